namespace Talneren.Loyalty.PersonalArea.Storage
{
	using System.Linq;

	using Microsoft.EntityFrameworkCore;

	using Talneren.Loyalty.PersonalArea.Application;
	using Talneren.Loyalty.PersonalArea.Domain;
	using static Talneren.Loyalty.PersonalArea.Application.Constants;

	public class BrandStorage : IBrandStorage
	{
		private readonly IStorage _storage;

		public BrandStorage(IStorage storage)
		{
			_storage = storage;
		}

		/// <summary>
		/// Получить бренд по коду.
		/// </summary>
		/// <param name="code">Код бренда.</param>
		/// <returns></returns>
		public Brand GetByCode(string code)
		{
			// A null or empty code falls back to the default brand, and an unknown code gives
			// null. Find may return an already tracked instance without querying.
			var query = _storage.Brand;
			return !string.IsNullOrEmpty(code) ?
				query.FirstOrDefault(b => b.Code == code) :
				query.Find(DefaultBrand.Id);
		}

		/// <summary>
		/// Получить бренд по коду без отслеживания.
		/// </summary>
		/// <param name="code">Код бренда.</param>
		/// <returns></returns>
		public Brand GetByCodeAsNoTracking(string code)
		{
			// Find is not available after AsNoTracking, so the default brand is queried by Id
			// instead. The result is not tracked.
			var query = _storage.Brand
				.AsNoTracking();
			return !string.IsNullOrEmpty(code) ?
				query.FirstOrDefault(b => b.Code == code) :
				query.FirstOrDefault(c => c.Id == DefaultBrand.Id);
		}
	}
}
