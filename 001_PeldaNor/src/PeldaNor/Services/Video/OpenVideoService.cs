/*
 * Flux action that carries the context for opening the video service.
 */
using FluxUnity;

namespace PeldaNor.Services.Video
{
    public class OpenVideoService : IFluxAction
    {
        public VideoServiceContext Context { get; set; }
    }
}
