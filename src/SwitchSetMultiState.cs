/*
 * On each physics step, every StateCondition is tested, and it is met when every source switch is
 * in its listed state. When a condition becomes met, each target is switched to its listed state,
 * and when it stops being met, to the opposite. _conditionsMetLastFrame holds the previous step's
 * met set to detect these changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SwitchSetMultiState : VALVAVELBehaviour {
	public StateCondition[] StateConditions;
	
	private HashSet<StateCondition> _conditionsMetLastFrame;
	
	private void Start() {
		_conditionsMetLastFrame = new HashSet<StateCondition>();
	}
	
	private void FixedUpdate() {
		
		HashSet<StateCondition> conditionsMetThisFrame = new HashSet<StateCondition>();
		
		foreach (StateCondition cond in StateConditions) {
			int sourceStatesMet = 0;
			
			foreach (SwitchState state in cond.SourceStates) {
				if (state.Switch.SwitchedOn == state.On) {
					sourceStatesMet++;
				}
			}
			
			// A condition with no source states is always met, so its targets switch on the first
			// step.
			if (sourceStatesMet == cond.SourceStates.Length) {
				conditionsMetThisFrame.Add(cond);
			}
		}
		
		// Conditions that stopped being met are handled before newly met ones, so a target shared
		// by both ends in the newly met condition's state.
		foreach (StateCondition metLastFrame in _conditionsMetLastFrame) {
			if (!conditionsMetThisFrame.Contains(metLastFrame)) {
				switchTargets(metLastFrame.TargetStates, false, Array.IndexOf(StateConditions, metLastFrame));
			}
		}
		
		foreach (StateCondition metThisFrame in conditionsMetThisFrame) {
			if (!_conditionsMetLastFrame.Contains(metThisFrame)) {
				switchTargets(metThisFrame.TargetStates, true, Array.IndexOf(StateConditions, metThisFrame));
			}
		}
		
		_conditionsMetLastFrame = conditionsMetThisFrame;
	}
	
	private void switchTargets(SwitchState[] targets, bool enableState, int dbg = -1) {
		Debug.Log("SwitchBoard " + (enableState ? "Enabling " : "Disabling") +"  "  + dbg);
		foreach (SwitchState state in targets) {
			if (enableState) {
				state.Switch.Switch(this.gameObject, state.On);
			} else {
				state.Switch.Switch(this.gameObject, !state.On);
			}
		}
	}
	
	
	//Data structures for configuration
	[Serializable]
	public class SwitchState {
		public Switchable Switch;
		public bool On;
	}
	
	[Serializable]
	public class StateCondition {
		public SwitchState[] SourceStates;
		public SwitchState[] TargetStates;
	}
}
