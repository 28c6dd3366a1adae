/*
 * Declares create, read, update and delete of products and services. Writes return the raw
 * HttpResponseMessage.
 */
using Billing.Shared.DataTranferObjects;

namespace Billing.Client.HttpRepository
{
    /// <summary>
    /// CRUD of products and services.
    /// </summary>
    public interface IProductServiceHttpRepository
    {
        /// <summary>
        /// getAllServices defaults to false, so a call with no arguments passes false.
        /// </summary>
        Task<IEnumerable<ProductServiceDto>> GetProductServices(bool getAllServices = false);
        Task<ProductServiceDto> GetProductService(int id);
        Task<HttpResponseMessage> CreateProductService(ProductServiceDto service);
        Task<HttpResponseMessage> DeleteProductService(int id);
        Task<HttpResponseMessage> UpdateProductService(ProductServiceDto service);
    }
}
