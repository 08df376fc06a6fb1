// Blank placeholder for the bloom post-process effect of DaltaVia (used by GameRenderer.RenderBloom).
// The Direct3D stand-in reads this file but compiles nothing, so it holds no shader code:
// only the techniques the code selects, as empty blocks.
// Parameters the code sets: sceneTexture, brightTexture, bloomTexture, sampleOffsets,
//   sampleWeights, exposureLevel.

technique BrightPass
{
}

technique GaussianBlur
{
}

technique FinalPass
{
}
