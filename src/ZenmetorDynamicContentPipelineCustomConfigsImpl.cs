/// <summary>
/// Concrete subclass of CustomConfigs.Impl that only adds a public parameterless constructor.
/// </summary>
public class ZenmetorDynamicContentPipelineCustomConfigsImpl : Zenmetor.DynamicContentPipeline.CustomConfigs.Impl
{
	public ZenmetorDynamicContentPipelineCustomConfigsImpl() {}
	
}
