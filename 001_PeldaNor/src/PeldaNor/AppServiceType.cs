namespace PeldaNor
{
    /// <summary>
    /// The services AppServiceManager opens, each a scene of its own.
    /// </summary>
    public enum AppServiceType
    {
        QRService,
        VideoService
    }

    /// <summary>
    /// What a service is opened with; the opened scene reads it from AppServiceInfo.ServiceContext.
    /// </summary>
    public interface IAppServiceContext
    {
    }
}
