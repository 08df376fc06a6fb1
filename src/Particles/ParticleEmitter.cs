/*
 * Builds a fixed pool of particles for one emitter. Each particle gets a position inside an
 * axis-aligned box, plus a velocity, start delay and life span drawn at random between given
 * bounds. The emitter owns the texture and a vertex buffer with one slot per particle, and its
 * settings come either from an XML file or from arguments. Each Update counts down the emitter's
 * start and end times, then updates every particle and records whether any lay fully inside the
 * frustum. The renderer reads List, Texture and VertexBuffer, and calls DisposeVertexBuffer before
 * dropping an emitter.
 */
using System;
using System.Collections;
using System.Drawing;               //For Color
using System.Xml;                   //For Loading particle emmiters

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.Samples.DirectX.UtilityToolkit;

using DaltaVia.Helpers;
using DaltaVia.Managers;

namespace DaltaVia.Particles
{
  public struct PointVertex
  {
    public Vector3 v;
    public int color;
    public float size;

    public static readonly VertexFormats Format = VertexFormats.Position | VertexFormats.Diffuse;
  }

  public class ParticleEmitter
  {
    /// <summary>
    /// Created in LoadEmitter, so GetRandomBetween works only after LoadEmitter has run.
    /// </summary>
    System.Random mRandObj;
    // Seeds each emitter's own generator, so emitters made within one clock tick differ.
    static System.Random mSeeds = new System.Random();
    private ArrayList mParticles = null;

    public ArrayList List { get { return mParticles; } }

    private Texture mTexture = null;
    public Texture Texture
    {
      get { return mTexture; }
      set { mTexture = value; }
    }

    private VertexBuffer mVertexBuffer = null;
    public VertexBuffer VertexBuffer
    {
      get { return mVertexBuffer; }
    }

    float mStartTime = 0; //Time until this emitter should start creating particles
    float mEndTime = 0;   //Time until this emitter should stop creating particles (-1 means infinity)
    bool mIsVisible = false;

    /*
       Loads from file
    */
    public ParticleEmitter(Framework framework, Device device,
                            Vector3 posFrom, Vector3 posTo,
                            float startTime, float endTime,
                            string particlePath, string xmlFile)
    {

      // The emitter file and the texture it names are both looked up under particlePath.
      ParticleEmitterParameters par = new ParticleEmitterParameters(particlePath + xmlFile);

      mStartTime = startTime;
      mEndTime = endTime;

      LoadEmitter(framework,device,par.Count,posFrom,posTo,
        par.VelocityFrom,par.VelocityTo, par.StartFrom, par.StartTo, par.LifeFrom, par.LifeTo,
        par.FadeOutPercent, par.Size, par.DiffuseColor, particlePath+par.TextureName, par.NrRepeats);
    }
    /*
      Programmatically
    */
    public ParticleEmitter(Framework framework, Device device, int count, Vector3 posFrom, Vector3 posTo,
     Vector3 velFrom, Vector3 velTo, float timeFrom, float timeTo, float lifeSpanFrom,
     float lifeSpanTo, float fadeOutPercent, float size, Color color, float startTime, float endTime,
     string particlePath, string texture, int nrRepeats)
    {
      mStartTime = startTime;
      mEndTime = endTime;
      LoadEmitter(framework, device, count, posFrom, posTo, velFrom,velTo, timeFrom, timeTo, lifeSpanFrom, lifeSpanTo,
                  fadeOutPercent, size, color, particlePath+texture, nrRepeats);
    }

    public  void LoadEmitter(Framework framework,Device device, int count, Vector3 posFrom, Vector3 posTo,
                              Vector3 velFrom, Vector3 velTo, float timeFrom,
                              float timeTo, float lifeSpanFrom, float lifeSpanTo,
                              float fadeOutPercent,
                             float size, Color color, string texture, int nrRepeats)
    {
        mRandObj = new System.Random(mSeeds.Next());
        mTexture = TextureManager.GetInstance(framework).LoadTexture(device, texture);

        // Sized to count vertices, one per particle, so the whole pool can be written in one call.
        mVertexBuffer = new VertexBuffer(typeof(PointVertex), count, device, Usage.WriteOnly | Usage.Points,
          PointVertex.Format, Pool.Managed);


        mParticles = new ArrayList();

        for (int i = 0; i < count; i++)
        {
          Particle particle = new Particle(GetRandomBetween(posFrom, posTo),  /* Random pos in bounding box */
           GetRandomBetween(velFrom, velTo),            /* Random vel */
           color, size, GetRandomBetween(timeFrom, timeTo), /* Random time */
           GetRandomBetween(lifeSpanFrom, lifeSpanTo), /* Random life span */
           fadeOutPercent, nrRepeats);
          mParticles.Add(particle);
        }
    }
    public void Update(float elapsedTime, ViewFrustum frustum)
    {
      // An end time of -1 never counts down; a positive one counts down from creation, start delay
      // included. With a start of 2 and an end of 5, particles appear after 2 seconds and stop
      // respawning after 5. An end time of 0 is never counted down and never stops respawning
      // either.
      if (mEndTime > 0 && mEndTime != -1)
      {
        mEndTime -= elapsedTime;
      }
      if (mStartTime > 0)
      {
        mStartTime -= elapsedTime;
        return;
      }

      mIsVisible = false;
      foreach (Particle particle in mParticles)
      {
        // Once the end time has passed, repeats are cleared, so live particles finish their life
        // and then stay dead, letting IsAlive turn false.
        if (mEndTime < 0 && mEndTime != -1)
        {
          particle.NrRepeats = 0;
          particle.NrRepeatsLeft = 0;
        }

        // Tested before the particle moves this update; a partly visible particle does not make
        // the emitter visible.
        if (frustum.CullSphere(particle.Position, particle.Size) == ViewFrustum.Visibility.FullyVisible)
        {
          mIsVisible = true;
        }

        particle.Update(elapsedTime);
      }
    }

    public bool IsActive()
    {
      if (mStartTime > 0) return false;
      else return true;
    }
    /// <summary>
    /// Unstarted particles still hold their full life, so they count as alive here; an empty pool
    /// is never alive.
    /// </summary>
    public bool IsAlive()
    {
      foreach (Particle part in mParticles)
      {
        if (part.IsAlive) return true;
      }
      return false;
    }
    public bool IsVisible()
    {
      return mIsVisible;
    }

    /// <summary>
    /// Uniform between the bounds: min 2, max 6 and a draw of 0.25 give 2 + 4 * 0.25 = 3. Swapped
    /// bounds still give a value between them.
    /// </summary>
    public float GetRandomBetween(float min, float max)
    {
      return (min + (max - min) * (float)mRandObj.NextDouble());
    }
    public Vector3 GetRandomBetween(Vector3 min, Vector3 max)
    {
      float newX = GetRandomBetween(min.X, max.X);
      float newY = GetRandomBetween(min.Y, max.Y);
      float newZ = GetRandomBetween(min.Z, max.Z);
      Vector3 res = new Vector3(newX, newY, newZ);

      return res;
    }
    public void DisposeVertexBuffer()
    {
      if (mVertexBuffer != null)
      {
        mVertexBuffer.Dispose();
        mVertexBuffer = null;
      }
    }
  } //class
} //namespace
