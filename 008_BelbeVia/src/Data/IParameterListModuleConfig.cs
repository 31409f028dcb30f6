/*
 * Module configuration whose settings are carried as one parameter list.
 */
namespace BelbeVia.Data
{
    public interface IParameterListModuleConfig
    {
        IParameterList Parameters { get; set; }
    }
}
