/*
 * Enables a particle emitter and renderer only while a named animation plays inside a frame
 * window; the frames are converted to seconds once, at Start.
 */
using UnityEngine;

public class ParticleAnimationToggle : VALVAVELBehaviour {
	public float AnimationFrameRate = 30;
	public ParticleEmitter TargetEmitter;
	public ParticleRenderer TargetRenderer;
	public Animation SourceAnimationComponent;
	public string AnimationName;
	public int AnimationStartFrame;
	public int StartShowingParticlesFrame;
	public int StopShowingParticlesFrame;

	float _startTime;
	float _endTime;
	
	// Use this for initialization
	void Start() {
		// Frames are relative to AnimationStartFrame. For example, frames 45 to 90 with a start of
		// 30 at 30 fps give 0.5 s to 2 s.
		_startTime = (this.StartShowingParticlesFrame - this.AnimationStartFrame) / this.AnimationFrameRate;
		_endTime = (this.StopShowingParticlesFrame - this.AnimationStartFrame) / this.AnimationFrameRate;
	}
	
	// Update is called once per frame
	void Update() {
		// Both window ends are inclusive; while the animation isn't playing, both components are
		// turned off.
		bool currentlyShowing = SourceAnimationComponent.IsPlaying(AnimationName) &&
			(SourceAnimationComponent[AnimationName].time >= _startTime && SourceAnimationComponent[AnimationName].time <= _endTime);

		if(TargetEmitter != null) TargetEmitter.enabled = currentlyShowing;
		if(TargetRenderer != null) TargetRenderer.enabled = currentlyShowing;
	}
}
