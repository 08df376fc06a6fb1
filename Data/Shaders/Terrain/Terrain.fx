// Blank placeholder for the terrain (directional light) effect of DaltaVia (used by TerrainRenderer).
// The Direct3D stand-in reads this file but compiles nothing, so it holds no shader code:
// only the techniques the code selects, as empty blocks.
// Parameters the code sets: angleBegin, angleFactor, clipPlane, diffuseColor, farPlane,
//   heightScale, heightTexture1, heightTexture2, lightDir, matInvWorld, matLightWorldViewProj,
//   matWorldViewProj, nearPlane, shadowColor, steep1Begin, steep1Factor, steep2End,
//   steep2Factor, steepTexture, trans1End, trans1Factor.

technique Render
{
}

technique RenderReflection
{
}

technique CreateShadowMap
{
}
