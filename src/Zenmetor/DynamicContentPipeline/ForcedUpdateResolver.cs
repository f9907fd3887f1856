/*
 * Abstract handle for resuming, stopping or retrying the pipeline; subclasses supply each action.
 */
namespace Zenmetor.DynamicContentPipeline
{
    public abstract class ForcedUpdateResolver
    {

        public abstract void ResumePipeline();
        public abstract void StopPipeline();
        public abstract void Retry();

    }

}
