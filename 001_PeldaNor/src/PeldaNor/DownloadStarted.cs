/*
 * Events with no data; observers tell download outcomes apart by type.
 */
using Flux;
namespace PeldaNor
{
	public class DownloadStarted : IFluxEvent
	{
	}

	public class DownloadCancelled : IFluxEvent
	{
	}

	public class DownloadFinished: IFluxEvent
	{
	}

	public class DownloadFailed: IFluxEvent
	{
	}
}
