using System;
using System.Drawing;

using Microsoft.DirectX.Direct3D;

namespace DaltaVia.Game
{
    public partial class GameRenderer
    {
        /**
         * render the scene into the bloom render target and bloom it onto the back buffer
         */
        private int RenderBloom(Device device, float elapsedTime)
        {
            int trisRendered = 0;

            // keep the back buffer and render the scene into the bloom render target
            mPostProcessRenderer.BeginPostProcess();
            device.SetRenderTarget(0, mBloomRenderSurface);
            device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, Color.SkyBlue, 1.0f, 0);

            trisRendered += mSkydomeRenderer.Render(device, elapsedTime, mDirectionalLight);
            trisRendered += mTerrainRenderer.RenderPRTShadowMapped(device, elapsedTime, mSHLerpedLight, mDirectionalLight, mObjectShadowMapTexture, mTerrainShadowMapTexture);
            trisRendered += mWaterRenderer.Render(device, elapsedTime, mDirectionalLight);
            trisRendered += mStaticObjectsRenderer.Render(device, elapsedTime, mDirectionalLight);
            trisRendered += mParticleRenderer.Render(device, elapsedTime, mDirectionalLight);

            // 5x5 Gaussian blur: offsets (u, v pairs) in texels of the half-size bloom targets
            SurfaceDescription desc = mFramework.BackBufferSurfaceDescription;
            float[] sampleOffsets = new float[25 * 2];
            float[] sampleWeights = new float[25];
            for (int i = 0; i < 25; i++)
            {
                int x = i % 5 - 2;
                int y = i / 5 - 2;
                sampleOffsets[i * 2] = x / (float)(desc.Width / 2);
                sampleOffsets[i * 2 + 1] = y / (float)(desc.Height / 2);
                sampleWeights[i] = GaussianDistribution(x, y, 1.0f);
            }

            mBloomEffect.SetValue("sceneTexture", mBloomRenderTargetTexture);
            mBloomEffect.SetValue("brightTexture", mBloomRenderTexture3);
            mBloomEffect.SetValue("bloomTexture", mBloomRenderTexture2);
            mBloomEffect.SetValue("sampleOffsets", sampleOffsets);
            mBloomEffect.SetValue("sampleWeights", sampleWeights);
            mBloomEffect.SetValue("exposureLevel", mBloomExposureLevel);

            // bright areas into texture 3, blurred into texture 2, then scene and bloom scaled by
            // the exposure onto the back buffer
            trisRendered += RenderBloomPass(device, elapsedTime, "BrightPass", mBloomSurface3);
            trisRendered += RenderBloomPass(device, elapsedTime, "GaussianBlur", mBloomSurface2);
            trisRendered += RenderBloomPass(device, elapsedTime, "FinalPass", null);

            return trisRendered;
        }

        /**
         * draw the full-screen quad with one bloom technique, into renderSurface or (null) the back buffer
         */
        private int RenderBloomPass(Device device, float elapsedTime, string technique, Surface renderSurface)
        {
            int trisRendered = 0;

            mBloomEffect.Technique = technique;
            int numPass = mBloomEffect.Begin(FX.None);
            for (int i = 0; i < numPass; i++)
            {
                mBloomEffect.BeginPass(i);
                if (renderSurface != null)
                    trisRendered += mPostProcessRenderer.RenderPostProcess(device, elapsedTime, renderSurface);
                else
                    trisRendered += mPostProcessRenderer.RenderFinalPass(device, elapsedTime);
                mBloomEffect.EndPass();
            }
            mBloomEffect.End();

            return trisRendered;
        }
    }
}
