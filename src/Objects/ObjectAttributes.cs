/*
 * Holds an object's position, rotation in degrees, scale and visibility, and keeps the matching
 * Direct3D matrices in step with them. Every setter and Set method except IsVisible rebuilds all
 * four matrices through UpdateMatrices, so MatWorld reflects the latest values without a separate
 * update call.
 */
namespace DaltaVia.Objects{
	using System;
	using Microsoft.DirectX;

	/// <summary>
	/// Stores object attributes.
	/// </summary>
	public class ObjectAttributes{
		Vector3 translation = new Vector3();
		Vector3 rotation = new Vector3();
		/// <summary>
		/// Unit scale by default, so the identity matrices below already agree with these starting
		/// values.
		/// </summary>
		Vector3 scaling = new Vector3(1.0f,1.0f,1.0f);
		bool isVisible = true;

		Matrix matTranslation = Matrix.Identity;
		Matrix matRotation = Matrix.Identity;
		Matrix matScaling = Matrix.Identity;
		/// <summary>
		/// Identity matches zero translation, zero rotation and unit scaling, so the matrices are
		/// valid before any setter runs.
		/// </summary>
		Matrix matWorld = Matrix.Identity;

		public Vector3 Translation {
			get {return translation;}
			set {translation = value;UpdateMatrices();}
		}

		public Vector3 Rotation {
			get {return rotation;}
			set {rotation = value;UpdateMatrices();}
		}

		public Vector3 Scaling {
			get {return scaling;}
			set {scaling = value;UpdateMatrices();}
		}

		public Matrix MatTranslation {
			get {return matTranslation;}
		}

		public Matrix MatRotation {
			get {return matRotation;}
		}

		public Matrix MatScaling {
			get {return matScaling;}
		}

		public Matrix MatWorld {
			get {return matWorld;}
		}

		public bool IsVisible {
			get {return isVisible;}
			set {isVisible = value;}
		}

		public void SetPositionX(float x){
			// Vector3 is a struct held in a field, so this changes the stored component in place
			// before the rebuild.
			translation.X = x;
			UpdateMatrices();
		}

		public void SetPositionY(float y){
			translation.Y = y;
			UpdateMatrices();
		}
		
		public void SetPositionZ(float z){
			translation.Z = z;
			UpdateMatrices();
		}

		public void SetRotationX(float x){
			rotation.X = x;
			UpdateMatrices();
		}

		public void SetRotationY(float y){
			rotation.Y = y;
			UpdateMatrices();
		}
		
		public void SetRotationZ(float z){
			rotation.Z = z;
			UpdateMatrices();
		}

		/// <summary>
		/// Scales the object by the same factor on all three axes.
		/// </summary>
		public void SetUniformScale(float scale){
			scaling = new Vector3(scale, scale, scale);
			UpdateMatrices();
		}

		/// <summary>
		/// Updates all matrices after a value has changed.
		/// </summary>
		void UpdateMatrices(){
			matTranslation = Matrix.Translation(translation);
			// Angles are stored in degrees and converted to radians here, e.g. 90 becomes π/2. In
			// DirectX's row-vector convention the left factor applies first, so X rotates first,
			// then Y, then Z.
			matRotation = Matrix.RotationX((float) (rotation.X * Math.PI) / 180.0f) * 
				Matrix.RotationY((float) (rotation.Y * Math.PI) / 180.0f) * 
				Matrix.RotationZ((float) (rotation.Z * Math.PI) / 180.0f);
			matScaling = Matrix.Scaling(scaling);
			// Scale, then rotate, then translate, so the object scales and turns about its own
			// origin before moving. In the reverse order, translation would be applied first and
			// the rotation would swing the object around the world origin.
			matWorld = matScaling * matRotation * matTranslation;
		}
	}
}
