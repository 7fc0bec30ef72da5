using System;

namespace Telvevan.Core.Constants
{
    /// <summary>
    /// What the product works with (setting "ProductAttribute").
    /// </summary>
    [Flags]
    public enum ProductAttribute
    {
        None = 0,
        FibroScan = 1
    }
}
