/*
 * Groups error codes into classification values.
 */
using System.Windows.Forms;

namespace ErrorData
{
    public enum ErrorCodeClassifications
    {
        Unknown = -1,
        GeneratorFault = 1,
        Advisory = 2,
        /// <summary>
        /// Has the same value as Advisory, so the two compare equal.
        /// </summary>
        InterlockFault = 2,
        Hardware = 3,
        Software = 4,
    }
}
