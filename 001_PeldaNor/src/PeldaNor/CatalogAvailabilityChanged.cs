/*
 * Flux event carrying no data, emitted by the catalog store on REFRESH_CATALOG_NONET.
 */
using Flux;
using PeldaNor;

namespace PeldaNor
{
	public class CatalogAvailabilityChanged: IFluxEvent
	{
		public CatalogAvailabilityChanged()
		{

		}
	}
}
