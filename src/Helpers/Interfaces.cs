using System;

using Microsoft.DirectX.Direct3D;

using DaltaVia.PRT;

namespace DaltaVia.Helpers
{
	/// <summary>
	/// Parameters that are read from and written to an XML file.
	/// </summary>
	public interface IXmlParameter
	{
		void LoadFromFile(string fileName);
		void SaveToFile(string fileName);
	}

	/// <summary>
	/// A renderer that is updated with the camera's frustum and draws with a directional light.
	/// Render returns the number of triangles drawn.
	/// </summary>
	public interface IRenderer
	{
		void Update(float elapsedTime, ViewFrustum frustum);
		int Render(Device device, float elapsedTime, DirectionalLight dirLight);
	}

	/// <summary>
	/// A renderer that can draw itself mirrored at the water plane.
	/// </summary>
	public interface IReflectionRenderer
	{
		int RenderReflection(Device device, float elapsedTime, DirectionalLight dirLight);
	}

	/// <summary>
	/// A renderer that can draw itself into the light's shadow map.
	/// </summary>
	public interface IShadowMapRenderer
	{
		int RenderToShadowMap(Device device, float elapsedTime, DirectionalLight dirLight);
	}

	/// <summary>
	/// A renderer lit by precomputed radiance transfer with a spherical harmonic light.
	/// </summary>
	public interface IPRTRenderer
	{
		void Update(float elapsedTime, ViewFrustum frustum);
		int RenderPRT(Device device, float elapsedTime, SHLight prtLight);
	}

	/// <summary>
	/// A PRT renderer that can draw itself mirrored at the water plane.
	/// </summary>
	public interface IPRTReflectionRenderer
	{
		int RenderPRTReflection(Device device, float elapsedTime, SHLight prtLight);
	}

	/// <summary>
	/// A PRT renderer that receives the shadows of a shadow map.
	/// </summary>
	public interface IPRTShadowMapReceiverRenderer
	{
		int RenderPRTShadowMapped(Device device, float elapsedTime, SHLight prtLight, DirectionalLight dirLight, Texture shadowMap, Texture proofMap);
	}

	/// <summary>
	/// Draws full-screen passes into render targets and a final pass back to the saved target.
	/// </summary>
	public interface IPostProcessRenderer
	{
		void BeginPostProcess();
		void EndPostProcess();
		int RenderPostProcess(Device device, float elapsedTime, Surface renderSurface);
		int RenderFinalPass(Device device, float elapsedTime);
	}
}
