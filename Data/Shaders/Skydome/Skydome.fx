// Blank placeholder for the sky dome and sun effect of DaltaVia (used by SkydomeRenderer).
// The Direct3D stand-in reads this file but compiles nothing, so it holds no shader code:
// only the techniques the code selects, as empty blocks.
// Parameters the code sets: AlbedoTexture, SunMask, matProj, matWorld, matWorldView,
//   matWorldViewProj, sunColor, timeOfDay.

technique RenderSkydome
{
}

technique RenderSun
{
}
