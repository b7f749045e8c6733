/*
 * Camera image effect that runs the rendered frame through a snow shader. OnEnable builds a
 * material from the shader found by name, turns on the camera's depth-normals texture and pushes
 * the settings. OnRenderImage pushes the same values again every frame, so inspector edits and
 * camera movement reach the shader, then blits source to destination through the material.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class ScreenSpaceSnow : MonoBehaviour
{
	public Texture2D snowTexture;

	public float snowTextureScale = 1f;

	public Color snowColor = Color.white;

	[Range(0f, 1f)]
	public float bottomThreshold;

	[Range(0f, 1f)]
	public float topThreshold = 0.6f;

	private Material material;

	private Camera cam;

	private void OnEnable()
	{
		material = new Material(Shader.Find("Custom/ImageEffects/ScreenSpaceSnow"));
		cam = gameObject.GetComponent<Camera>();
		cam.depthTextureMode |= DepthTextureMode.DepthNormals;
		ValueChanged();
	}

	private void OnDisable()
	{
		// The material made in OnEnable is released here; the next enable makes a new one.
		DestroyImmediate(material);
	}

	public void ValueChanged()
	{
		material.SetTexture("_SnowTexture", snowTexture);
		material.SetFloat("_SnowTextureScale", snowTextureScale);
		// The camera-to-world matrix changes whenever the camera moves, which is why OnRenderImage
		// sets it again each frame.
		material.SetMatrix("_CamToWorld", cam.cameraToWorldMatrix);
		material.SetColor("_SnowColor", snowColor);
		material.SetFloat("_BottomThreshold", bottomThreshold);
		material.SetFloat("_TopThreshold", topThreshold);
	}

	private void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		material.SetTexture("_SnowTexture", snowTexture);
		material.SetFloat("_SnowTextureScale", snowTextureScale);
		material.SetMatrix("_CamToWorld", cam.cameraToWorldMatrix);
		material.SetColor("_SnowColor", snowColor);
		material.SetFloat("_BottomThreshold", bottomThreshold);
		material.SetFloat("_TopThreshold", topThreshold);
		Graphics.Blit(source, destination, material);
	}
}
