/*
 * Supplies FentaLio data utilities through the IDataFactory interface.
 */
namespace BelbeVia.Data.FentaLio
{
    public class FentaLioFactory : IDataFactory
    {
        public IDataUtility GetDataUtility ()
        {
            // Each call returns a new, uncached utility.
            return new FentaLioUtility ();
        }
    }
}
