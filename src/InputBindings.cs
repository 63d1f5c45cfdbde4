/*
 * Registers its listed bindings with InputHelper while enabled and removes the same bindings,
 * matched by ID, when disabled.
 */
using UnityEngine;
using System.Collections.Generic;

public class InputBindings : MonoBehaviour {

	public List<InputHelper.InputBinding> bindings;

	void OnEnable() {
		foreach(InputHelper.InputBinding binding in bindings) {
			InputHelper.AddInputBinding(binding.function, binding);
		}
	}

	void OnDisable() {
		foreach(InputHelper.InputBinding binding in bindings) {
			InputHelper.RemoveBinding(binding);
		}
	}
}
