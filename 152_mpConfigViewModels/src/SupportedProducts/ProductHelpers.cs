namespace SupportedProducts
{
    using System.Collections.Generic;
    using Products;

    /// <summary>
    /// Действия над несколькими продуктами
    /// </summary>
    public static class ProductHelpers
    {
        /// <summary>
        /// Отключить ModPlus от всех продуктов, к которым он подключен
        /// </summary>
        /// <param name="products">Продукты</param>
        public static void RemoveAllAttachments(IEnumerable<SupportedProduct> products)
        {
            foreach (var product in products)
            {
                if (product.IsConnected)
                    product.IsConnected = false;
            }
        }
    }
}
