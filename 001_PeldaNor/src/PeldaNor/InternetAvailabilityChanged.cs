/*
 * Flux event carrying no data, emitted by the catalog store when internet availability changes.
 */
using System;
using Flux;
using PeldaNor;
using Environment = Flux.Environment;

namespace PeldaNor
{
	public class InternetAvailabilityChanged: IFluxEvent
	{
		public InternetAvailabilityChanged()
		{

		}
	}
}
