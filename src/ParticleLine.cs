/*
 * Draws a line of particles between two anchors. Show emits ParticleCount particles into both
 * systems and marks the line visible. While it is visible, each LateUpdate repositions every
 * particle along the line and recolors the colored system. Hide zeroes every particle's lifetime
 * to clear both systems.
 */
using UnityEngine;

public class ParticleLine : MonoBehaviour
{
	public int ParticleCount = 100;
	public Transform StartAnchor;
	public Transform EndAnchor;
	public Color StartColor;
	public Color EndColor;

	public ParticleSystem Colored;
	public ParticleSystem White;

	public bool Visible { get; private set; }

	ParticleSystem.Particle[] _coloredParticles;
	ParticleSystem.Particle[] _whiteParticles;

	public void Show()
	{
		this.Colored.Emit(this.ParticleCount);
		this.White.Emit(this.ParticleCount);
		this.Visible = true;
	}

	public void Hide()
	{
		this.Visible = false;
		for (int i = 0; i < this.ParticleCount; i++)
		{
			this._coloredParticles[i].lifetime = 0;
			this._whiteParticles[i].lifetime = 0;
		}

		this.Colored.SetParticles(this._coloredParticles, this._coloredParticles.Length);
		this.White.SetParticles(this._whiteParticles, this._whiteParticles.Length);
	}

	protected void Start()
	{
		// The arrays are sized once here, so later changes to ParticleCount aren't matched by
		// them.
		this._coloredParticles = new ParticleSystem.Particle[this.ParticleCount];
		this._whiteParticles = new ParticleSystem.Particle[this.ParticleCount];
	}

	protected void LateUpdate()
	{
		if (!Visible) { return; }

		this.Colored.GetParticles(_coloredParticles);

		for (int i = 0; i < this.ParticleCount; i++)
		{
			// For example, with 100 particles, i = 50 gives t = 0.5, the midpoint. The last
			// particle sits at 0.99, just short of EndAnchor.
			var t = (float)i / (float)this.ParticleCount;
			this._coloredParticles[i].position = Vector3.Lerp(this.StartAnchor.position, this.EndAnchor.position, t);
			this._coloredParticles[i].color = Color.Lerp(StartColor, EndColor, t);
		}

		this.Colored.SetParticles(this._coloredParticles, this._coloredParticles.Length);

		this.White.GetParticles(_whiteParticles);

		for (int i = 0; i < this.ParticleCount; i++)
		{
			var t = (float)i / (float)this.ParticleCount;
			this._whiteParticles[i].position = Vector3.Lerp(this.StartAnchor.position, this.EndAnchor.position, t);
		}

		this.White.SetParticles(this._whiteParticles, this._whiteParticles.Length);
	}
}
