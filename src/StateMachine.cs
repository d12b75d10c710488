/*
 * Builds one instance of each state type at construction, keyed by type, and forwards the owner's
 * fixed update and animation calls to the current state. A switch looks the state up by type, then
 * runs exit on the old state before enter on the new one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class StateMachine<T> where T : Actor {

	private T _owner;
	public State<T> CurrentState { get; private set; }

	public State<T> PreviousState { get; private set; }

	private readonly Dictionary<Type, State<T>> availableStates;

	public StateMachine(T owner, Type[] stateTypes, object[] initialStateConfig = null) {
		_owner = owner;
		// The first type is the initial state, so stateTypes must be non-empty, and a repeated
		// type makes Add throw.
		CurrentState = (State<T>)Activator.CreateInstance(stateTypes[0]);

		availableStates = new Dictionary<Type, State<T>>();
		availableStates.Add(stateTypes[0], CurrentState);


		for (int i = 1; i < stateTypes.Length; i++) {
			availableStates.Add(stateTypes[i], (State<T>)Activator.CreateInstance(stateTypes[i]));
		}

		CurrentState.enterState(_owner, initialStateConfig != null ? initialStateConfig : new object[] { });
	}

	public void ChangeState<NewStateType>(params object[] configuration)
		where NewStateType : State<T> {

		State<T> newState;

		if (availableStates.TryGetValue(typeof(NewStateType), out newState)) {
			ChangeState(newState, configuration);
		}
		else {
			Debug.LogError("No State of type " + typeof(NewStateType) + " in statemachine owned by " + _owner);
		}
	}

	public void ChangeState(Type newStateType, params object[] configuration) {
		State<T> newState;

		if (availableStates.TryGetValue(newStateType, out newState)) {
			ChangeState(newState, configuration);
		}
		else {
			Debug.LogError("No State of type " + newStateType + " in statemachine owned by " + _owner);
		}
	}

	private void ChangeState(State<T> newState, params object[] configuration) {
		// Changing to the current state still runs exit and then enter on it.
		PreviousState = CurrentState;
		CurrentState = newState;

		PreviousState.exitState(_owner);
		CurrentState.enterState(_owner, configuration);
	}

	public void RevertToPreviousState() {
		if (PreviousState == null) {
			return;
		}

		// Previous becomes the state being left, so two calls return to the starting state; no
		// configuration is passed.
		ChangeState(PreviousState);
	}

	public void fixedUpdate() {
		CurrentState.fixedUpdate(_owner);
	}

	public void updateAnimation() {
		CurrentState.updateAnimation(_owner);
	}
}
