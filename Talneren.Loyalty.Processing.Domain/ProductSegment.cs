/*
 * A named segment of products that covers either all products or the products that the
 * product-in-segment storage reports as members.
 */
using System;

using Talneren.Loyalty.Processing.Domain.Interfaces;

namespace Talneren.Loyalty.Processing.Domain;

/// <summary>
/// Сегмент продуктов.
/// </summary>
public class ProductSegment : BaseEntity
{
    public string Name { get; protected set; } = null!;

    public bool All { get; protected set; }

    protected ProductSegment() { }

    /// <summary>
    /// Сегмент продуктов.
    /// </summary>
    /// <param name="id">уникальный идентификатор сегмента</param>
    /// <param name="name">имя сегмента</param>
    /// <param name="isAllProducts">флаг "все продукты"</param>
    public ProductSegment(Guid id, string name, bool isAllProducts)
    {
        Id = id;
        Name = name;
        All = isAllProducts;
    }

    public void Rename(string newName) => Name = newName;

    /// <summary>
    /// Changes only the all-products flag; ContainsProduct still reads the membership of single
    /// products from storage.
    /// </summary>
    public void UpdateProductIds(bool isAllProducts)
    {
        All = isAllProducts;
    }

    /// <summary>
    /// Returns true at once when All is set; when All is false the answer depends wholly on
    /// ProductExistInSegment.
    /// </summary>
    public bool ContainsProduct(Product product, IProductInSegmentStorage segmentStorage) => 
        All || segmentStorage.ProductExistInSegment(product, this);
}
