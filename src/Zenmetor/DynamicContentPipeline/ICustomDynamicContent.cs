/*
 * Contract for a content update job keyed by an A/B resolution: it starts an update or checks for
 * one, then is polled for progress, running state, result, error and last update size, and can be
 * aborted.
 */
using System;
using Zenmetor.ABTesting;

namespace Zenmetor.DynamicContentPipeline
{
    public interface ICustomDynamicContent
    {
        void StartContentUpdate( ABTestingResolution resolution );
        void CheckForUpdates( ABTestingResolution resolution );
        float Progress { get; }
        bool IsInProgress { get; }
        bool Result { get; }
        Exception Error { get; }
        long LastUpdateSize { get; }
        void InvalidateLastCheckReport();
        void Abort();
    }
}
