/*
 * Vector3 variable asset whose runtime value starts from startingValue and can be set, added to or
 * reset.
 */
using UnityEngine;

namespace ScriptableObjectVariable
{
	[CreateAssetMenu(fileName = "SOVector3", menuName = "ScriptableObjects/Variables/SOVector3", order = 51)]
	public class SOVector3 : ScriptableVariable, ISerializationCallbackReceiver
	{
		[SerializeField] private Vector3 startingValue = Vector3.zero;
		[System.NonSerialized] public Vector3 value;

		public void SetValue(Vector3 _value) => value = _value;

		public void SetValue(SOVector3 _value) => value = _value.value;

		public void AddValue(Vector3 _value) => value += _value;

		public void AddValue(SOVector3 _value) => value += _value.value;

		/// <summary>
		/// Runs on every load of the asset, so runtime changes to value are never serialized and
		/// each load starts again from startingValue.
		/// </summary>
		public void OnAfterDeserialize() => this.value = startingValue;

		public void OnBeforeSerialize() {}

		public override void ResetValue() => this.value = startingValue;
	}
}
