using System.Runtime.InteropServices;
using System.Text;

namespace SW.Common.Helpers
{
    public class MsiHelper
    {
        /// <summary>
        /// A GUID in braces is 38 characters, so buffers need 39 to include the terminating null.
        /// </summary>
        internal const int MaxGuidChars = 38;
        internal const int NoError = 0;
        internal const int ErrorNoMoreItems = 259;
        internal const int ErrorUnknownProduct = 1605;
        internal const int ErrorUnknownProperty = 1608;
        internal const int ErrorMoreData = 234;

        /// <summary>
        /// Request the Product Code for a specific product: http://msdn.microsoft.com/en-us/library/windows/desktop/aa371902.aspx
        /// </summary>
        /// <param name="lpUpgradeCode">[in] GUID of the upgrade code. Pass null to enumerate all products.</param>
        /// <param name="dwReserved">[in] Reserved. Set to 0.</param>
        /// <param name="iProductIndex">[in] Zero-based index of product in this context.</param>
        /// <param name="lpProductBuf">[out] Pointer to a buffer that, when this function returns, receives the product code of the related product. It is recommended that this buffer be at least MaxGuidChars + 1 in size.</param>
        /// <returns></returns>
        [DllImport("msi.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern int MsiEnumRelatedProducts(string lpUpgradeCode, int dwReserved
                                                        , int iProductIndex, StringBuilder lpProductBuf);

        /// <summary>
        /// Returns product information for published and installed products. http://msdn.microsoft.com/en-us/library/windows/desktop/aa370130.aspx
        /// </summary>
        /// <param name="product">[in] Specifies the product code of the product in question. If the product is not advertised or installed, the product code is not known. In that case, the szProduct argument can be an installed or advertised qualified component, suitable for identifying a product through the MsiGetProductInfo function even when the product code is unknown.</param>
        /// <param name="property">[in] Specifies the name of the property whose value being sought. Depending on the context of this call, invalid values may cause the function to fail with invalid parameter error.</param>
        /// <param name="valueBuf">[out] Pointer to a buffer that receives the requested property value. This argument can be null if the property value is not required. If present, then this buffer must be at least size characters, plus one for the terminating null character.</param>
        /// <param name="cchValueBuf">[in, out] Pointer to a variable that specifies the size, in characters, of the buffer pointed to by the lpValueBuf parameter. The embedded null character ('\0') following the data is not counted. Upon success, the variable returns the number of characters written to the buffer, again excluding the terminating null. Upon failure, the variable contains the size required for the buffer, and the content of the value buffer is indeterminate</param>
        /// <returns></returns>
        [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int MsiGetProductInfo(string product, string property, StringBuilder valueBuf, ref int cchValueBuf);

        /// <summary>
        /// Returns the install folder of the first product related to the upgrade code, or an empty
        /// string when none is found.
        /// </summary>
        public static string GetProductLocationFromInstaller(string productUpgradeCode)
        {
            var productCodeFromUpgradeCode = new StringBuilder();
            productCodeFromUpgradeCode.EnsureCapacity(MaxGuidChars + 1);
            // Index 0 takes only the first related product, and any other installed related
            // products are ignored.
            if (MsiEnumRelatedProducts(productUpgradeCode, 0, 0, productCodeFromUpgradeCode) != NoError)
                return "";


            //Use this product code to retrieve the install location
            var dataLen = 1024;
            var data = new StringBuilder(dataLen);
            // The return code is not checked, so a failed lookup or a location longer than the
            // buffer yields whatever the buffer holds, often an empty string.
            MsiGetProductInfo(productCodeFromUpgradeCode.ToString(), "InstallLocation", data, ref dataLen);

            return data.ToString();
        }
    }
}
