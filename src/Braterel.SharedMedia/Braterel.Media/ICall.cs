/*
 * A disposable call exposing its media network, and a factory creating calls.
 */
using System;

namespace Braterel.Media
{
    public interface ICall : IDisposable
    {
        IMediaNetwork Network { get; }
    }

    public interface ICallFactory
    {
        ICall Create(NetworkConfig config = null);
    }
}
