// Blank placeholder for the static object (Gouraud) effect of DaltaVia (used by StaticObjectsRenderer).
// The Direct3D stand-in reads this file but compiles nothing, so it holds no shader code:
// only the techniques the code selects, as empty blocks.
// Parameters the code sets: baseTexture, clipPlane, matLightWorldViewProj, matWorld,
//   matWorldViewProj, vecLightColor, vecLightDir, vecShadowColor.

technique Render
{
}

technique RenderReflection
{
}

technique CreateShadowMap
{
}
