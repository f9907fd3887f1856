/*
 * Internal sound contracts: a disposable provider that hands out audio source wrappers for each
 * owner, a subscribable event with no arguments, and a pump that exposes update and level-load
 * events plus real game time.
 */
using System;

namespace Zenmetor.SoundManager.Internals
{
    public interface IAudioSourceProvider : IDisposable
    {
        IAudioSourceWrapper GetSource( IAudioSourceOwner owner );
    }

    public interface IEvent
    {
        void AddHandler( Action handler );
        void RemoveHandler( Action handler );
    }

    public interface IUpdatePump
    {
        IEvent updateEvent { get; }
        IEvent levelLoadedEvent { get; }
        float realGameTime { get; }
    }
}
