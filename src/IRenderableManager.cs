/// <summary>
/// A manager that draws; RenderManager calls it around each camera's frame and once prefabs are
/// loaded (CheckReferences, InitRenderData).
/// </summary>
public interface IRenderableManager
{
	string GetName();

	DrawCallData GetDrawCallData();

	void BeginRendering(RenderManager.CameraInfo cameraInfo);

	void EndRendering(RenderManager.CameraInfo cameraInfo);

	void BeginOverlay(RenderManager.CameraInfo cameraInfo);

	void EndOverlay(RenderManager.CameraInfo cameraInfo);

	void UndergroundOverlay(RenderManager.CameraInfo cameraInfo);

	void CheckReferences();

	void InitRenderData();
}
