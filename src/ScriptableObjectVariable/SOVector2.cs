/*
 * Vector2 variable asset whose runtime value starts from startingValue and can be set, added to or
 * reset.
 */
using UnityEngine;

namespace ScriptableObjectVariable
{
	[CreateAssetMenu(fileName = "SOVector2", menuName = "ScriptableObjects/Variables/SOVector2", order = 51)]
	public class SOVector2 : ScriptableVariable, ISerializationCallbackReceiver
	{
		[SerializeField] private Vector2 startingValue = Vector2.zero;
		[System.NonSerialized] public Vector2 value;

		public void SetValue(Vector2 _value) => value = _value;

		public void SetValue(SOVector2 _value) => value = _value.value;

		public void AddValue(Vector2 _value) => value += _value;

		public void AddValue(SOVector2 _value) => value += _value.value;

		/// <summary>
		/// Runs on every load of the asset, so runtime changes to value are never serialized and
		/// each load starts again from startingValue.
		/// </summary>
		public void OnAfterDeserialize() => this.value = startingValue;

		public void OnBeforeSerialize() {}

		public override void ResetValue() => this.value = startingValue;
	}
}
