/*
 * Pairs a parameter definition name with its value, typed as object.
 */
namespace BelbeVia.Data
{
    public interface IParameterValue
    {
        string ParamDefName { get; set; }
        object ParamValue { get; set; }
    }
}
