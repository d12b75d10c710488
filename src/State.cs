/*
 * Base for actor states whose hooks do nothing by default; IfPredicateThenAction runs the action
 * only when the predicate holds.
 */
using UnityEngine;

public abstract class State<T> where T : Actor {
	public virtual void enterState(T actor, params object[] configuration) { }

	public virtual void fixedUpdate(T actor) { }

	public virtual void updateAnimation(T actor) { }

	public virtual void exitState(T actor) { }

	protected static void IfPredicateThenAction(T actor, System.Predicate<T> predicate, System.Action<T> action) {
		if (predicate(actor)) {
			action(actor);
		}
	}
}
