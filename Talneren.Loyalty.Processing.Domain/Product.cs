using System;

using Talneren.Loyalty.Processing.Domain.Exceptions;
using Talneren.Loyalty.Processing.Domain.Interfaces;

namespace Talneren.Loyalty.Processing.Domain;
public class Product : BaseEntity
{
    /// <summary>
    /// Код продукта
    /// </summary>
    public string Code { get; set; } = null!;

    /// <summary>
    /// Наименование продукта
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// Продукт
    /// </summary>
    /// <param name="id">уникальный идентификатор продукта</param>
    /// <param name="code">код продукта</param>
    public Product(Guid id, string code)
    {
        // Name stays null until set after construction.
        Id = id;
        Code = code;
    }

    protected Product()
    {
    }

    /// <summary>
    /// Prices live in productPriceStorage per price list, not on the product; these methods only
    /// delegate.
    /// </summary>
    public bool ExistPrice(PriceList priceList, IProductPriceStorage productPriceStorage) =>
        productPriceStorage.ExistPriceForProduct(this, priceList);

    // returns exist and price
    public bool TryGetPrice(PriceList priceList, IProductPriceStorage productPriceStorage, out double price) =>
        productPriceStorage.TryGetProductPrice(this, priceList, out price);
}
