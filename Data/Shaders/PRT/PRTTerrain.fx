// Blank placeholder for the PRT terrain effect of DaltaVia (used by TerrainRenderer).
// The Direct3D stand-in reads this file but compiles nothing, so it holds no shader code:
// only the techniques the code selects, as empty blocks.
// Parameters the code sets: angleBegin, angleFactor, cLight, clipPlane, heightScale,
//   heightTexture1, heightTexture2, lightDirection, lightScale, matLightViewProj, matProj,
//   matTextureGen, matViewToLightProj, matWorld, matWorldView, matWorldViewProj, shadowColor,
//   shadowIntensity, shadowMapTexture, steep1Begin, steep1Factor, steep2End, steep2Factor,
//   steepTexture, trans1End, trans1Factor, vLightCoefficients.
// Macros the code defines: NumCoefficients, SHADOWMAPSIZE, SHADOWEPSILON.

technique RenderWithPrt
{
}

technique RenderReflectionWithPrt
{
}

technique RenderWithPrtShadowMapped
{
}
