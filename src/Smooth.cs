/*
 * Provides frame-rate-independent smoothing. One helper converts a per-frame blend fraction to
 * elapsed time. The others are critically damped spring steps that move a float or Vector3 toward
 * a target, carrying a velocity the caller must keep between calls.
 */
using UnityEngine;

public class Smooth {
	static float kMinSmoothTime = .01f;
	static float kExpectedFrameRate = 60f;

	public static float timeCorrectPercentage( float percentage , float dt )
	{
		// Rescales a fraction tuned for 60 fps: p = 0.1 with dt = 1/30 gives f = 2, and 1 - 0.9² =
		// 0.19.
		float f = dt * kExpectedFrameRate;
		
		return ( 1f - Mathf.Pow (  1f - percentage , f ) );
	}
	
	static public void SmoothCD( ref float sourceVal , float targetVal, ref float velocity, float smoothTime , float dt ) {
		
		float tempSource = sourceVal;
		float tempTarget = targetVal;
		float tempVelocity = velocity;
		
	    tempTarget -= tempSource;
		
		tempSource += SmoothDeltaCD(tempTarget, ref tempVelocity, smoothTime, dt);

		velocity = tempVelocity;
		sourceVal = tempSource;
	}
	
	public static float SmoothDeltaCD (float change, ref float velocity, float smoothTime, float dt) {
		// The floor keeps omega finite when smoothTime is 0.
		smoothTime = Mathf.Max(smoothTime, kMinSmoothTime);
		float omega = 2f / smoothTime;

		float x = omega * dt;
		float exp = 1.0f / Mathf.Exp(Mathf.Max(x, 0f));
		float tempVelocity = (velocity - change * omega) * dt;
		velocity = (velocity - tempVelocity * omega) * exp;
		// Returns the step toward change. Example: smoothTime 0.5 gives omega 4, dt 0.25 gives x =
		// 1 and exp ≈ 0.368, so starting from rest a change of 10 yields a step of about 2.64.
		float output = change + (tempVelocity - change) * exp;
		
		return output;
	}

    public static void SmoothCD( ref Vector3 from , Vector3 to, ref Vector3 vel, float _smoothTime , float dt )
    {
        float smoothTime = Mathf.Max(_smoothTime, kMinSmoothTime);
        float omega = 2f / smoothTime;

        float x = omega * dt;
        float exp = 1.0f / Mathf.Exp(x);
        // change runs from the target to the current value, the opposite sign to the float
        // version, so the same spring step is written relative to to.
        Vector3 change = from - to;
        Vector3 tempVelocity = (vel + omega * change) * dt;
        vel = (vel - omega * tempVelocity) * exp;
        from = to + (change + tempVelocity) * exp;
    }
}
