/*
 * Enumerates five arithmetic operation choices, including a separate quotient option.
 */
namespace ElleRia.Converters
{
    public enum AritmeticOperation
    {
        Add,
        Subtract,
        Multiply,
        Divide,
        Quotient
    }
}
