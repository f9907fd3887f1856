/// <summary>
/// Concrete subclass of DynamicContent.Impl that only adds a public parameterless constructor.
/// </summary>
public class ZenmetorDynamicContentPipelineDynamicContentImpl : Zenmetor.DynamicContentPipeline.DynamicContent.Impl
{
	public ZenmetorDynamicContentPipelineDynamicContentImpl() {}
	
}
