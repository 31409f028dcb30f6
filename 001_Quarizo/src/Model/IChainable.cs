namespace Quarizo.Model
{
    /// <summary>
    /// A command that can be chained in a script: its input names the result of another command.
    /// </summary>
    public interface IChainable
    {
        /// <summary>
        /// The id other commands name as their source.
        /// </summary>
        string Id { get; set; }

        /// <summary>
        /// What the command reads.
        /// </summary>
        InputSpecification Input { get; set; }

        /// <summary>
        /// What the command yields.
        /// </summary>
        ResultSpecification Result { get; set; }
    }
}
