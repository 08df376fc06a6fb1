/*
 * Simulates one point particle: after a start delay it moves by its velocity plus a fixed downward
 * drift, and near the end of its life it fades towards black. When its life runs out it restarts
 * from its start position and colour while repeats remain, or forever when the repeat count is
 * negative.
 */
using System.Drawing;               //For Color
using System.Xml;                   //For Loading particle emmiters

using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.Samples.DirectX.UtilityToolkit;
using System.Configuration.Assemblies;

using DaltaVia.Helpers;
using DaltaVia.Game;
using DaltaVia.Managers;

namespace DaltaVia.Particles
{
  public class Particle
  {
    /// <summary>
    /// Added to Y as a speed rather than to the velocity, so the fall rate stays near 0.98 units
    /// per second instead of growing.
    /// </summary>
    private const float cParticleGravity = -0.98100007f;

    private Vector3 mPosition;
    private Vector3 mStartPosition;
    private Vector3 mVelocity;
    private Color mColor;
    private Color mStartColor;
    private float mSize;
    private float mLife;
    private float mStartLife;
    private float mStartTime;
    private float mFadeOutPercent;
    private int mNrRepeats;
    private int mNrRepeatsLeft;

    public bool IsAlive { get { return mLife > 0; } }
    public bool IsStarted { get { return mStartTime <= 0; } }

    public Vector3 Position { get { return mPosition; } }
    public Color DiffuseColor { get { return mColor; } }
    public float Size { get { return mSize; } }
    public int NrRepeatsLeft { set { mNrRepeatsLeft = value; } }
    public int NrRepeats { set { mNrRepeats = value; } }

    public Particle(Vector3 startPos, Vector3 vel, Color col, float size, float time, float lifeSpan,
                    float fadeOutPercent, int nrRepeats)
    {
      mPosition = mStartPosition = startPos;
      mVelocity = vel;
      mStartColor = mColor = col;
      mSize = size;
      mLife = mStartLife = lifeSpan;
      mStartTime = time;
      mNrRepeats = mNrRepeatsLeft = nrRepeats;
      mFadeOutPercent = fadeOutPercent;
    }

    public void Update(float elapsedTime)
    {
      if (mStartTime > 0)
      {
        mStartTime -= elapsedTime;
        return;
      }

      if (!IsAlive)
      {
        // On a respawn the update returns before moving, so the particle sets off from its start
        // position on the next update.
        if (mNrRepeats < 0 || mNrRepeatsLeft > 0)
        {
          mLife = mStartLife;
          mPosition = mStartPosition;
          mColor = mStartColor;
          if (mNrRepeatsLeft > 0)
          {
            mNrRepeatsLeft--;
          }
        }
        return;
      }

      // fadeOutPercent is a fraction of the life span. With a life span of 4 and 0.25, fading
      // covers the last second, and at 0.5 left a red of 200 becomes 200 * 0.5 / 1 = 100. Alpha is
      // always set to 255.
      if (mLife < mStartLife * mFadeOutPercent)
      {
        float r = ((float)mStartColor.R * mLife / (mStartLife * mFadeOutPercent));
        float g = ((float)mStartColor.G * mLife / (mStartLife * mFadeOutPercent));
        float b = ((float)mStartColor.B * mLife / (mStartLife * mFadeOutPercent));
        mColor = Color.FromArgb(255, (int)(r), (int)(g), (int)(b));
      }

      mPosition.X += mVelocity.X * elapsedTime;
      mPosition.Y += mVelocity.Y * elapsedTime;
      mPosition.Z += mVelocity.Z * elapsedTime;

      mPosition.Y += cParticleGravity * elapsedTime;
      mLife -= elapsedTime;
    }

  } //class
} //namespace
