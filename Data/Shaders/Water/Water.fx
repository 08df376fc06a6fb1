// Blank placeholder for the water effect of DaltaVia (used by WaterRenderer).
// The Direct3D stand-in reads this file but compiles nothing, so it holds no shader code:
// only the techniques the code selects, as empty blocks.
// Parameters the code sets: cubeMap, diffuseColor, distortionBigWaves, distortionSmallWaves,
//   eyePt, lightColor, lightDir, matProjTex, matWorld, matWorldViewProj, specularExponent,
//   specularScale, time, waterHeight, waterTexture, waveScale, waveTexture, windDirection.

technique RenderWithSunReflection
{
}

technique RenderWithoutSunReflection
{
}
