/*
 * Drives the streaming settings panel: loads the saved channel name into the input field, saves
 * channel edits, and asks TwitchManager to start or stop standby for that channel. Button
 * visibility and the input lock mirror the connection state, set in Start from IsStandby and
 * updated by the success, failure and deactivate paths.
 */
using Databox;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TwitchSettingsHandler : MonoBehaviour
{
	[SerializeField]
	private DataboxObject settingsSave;

	[Space]
	[SerializeField]
	private TMP_Text textActivateButton;

	[SerializeField]
	private TMP_InputField channelInputfield;

	[SerializeField]
	private TMP_Text prompt;

	[SerializeField]
	private Button activateButton;

	[SerializeField]
	private Button deactivateButton;

	private void Start()
	{
		prompt.text = string.Empty;
		// Without a TwitchManager the buttons keep the state they were authored with.
		if (TwitchManager.Instance == null)
		{
			return;
		}
		if (TwitchManager.Instance.IsStandby)
		{
			activateButton.gameObject.SetActive(value: false);
			deactivateButton.gameObject.SetActive(value: true);
			channelInputfield.interactable = false;
		}
		else
		{
			activateButton.gameObject.SetActive(value: true);
			deactivateButton.gameObject.SetActive(value: false);
			channelInputfield.interactable = true;
		}
	}

	private void OnEnable()
	{
		// Subscribing before LoadDatabase ensures the load callback is not missed if it fires
		// during the call.
		settingsSave.OnDatabaseLoaded += LoadStreamingSettings;
		settingsSave.LoadDatabase();
	}

	private void OnDisable()
	{
		settingsSave.OnDatabaseLoaded -= LoadStreamingSettings;
	}

	private void LoadStreamingSettings()
	{
		// Any exception while reading the saved channel leaves the field empty instead of
		// propagating.
		try
		{
			string value = DataBoxTools.GetChannel(settingsSave).Value;
			channelInputfield.text = value;
		}
		catch
		{
			channelInputfield.text = string.Empty;
		}
	}

	public void SetChannel(string channel)
	{
		DataBoxTools.GetChannel(settingsSave).Value = channel;
		// Each call writes the database straight away.
		settingsSave.SaveDatabase();
	}

	public void ActivateTwitchConnection()
	{
		// An empty channel name does nothing.
		if (channelInputfield.text != string.Empty)
		{
			// Disabled before the request, since a refused connection can report failure at once.
			activateButton.enabled = false;
			TwitchManager.Instance.ActivateStandby(channelInputfield.text, OnSuccess, OnFailure);
		}
	}

	private void OnSuccess()
	{
		Debug.Log("Connected to <color=green>" + channelInputfield.text + "</color>");
		PromptMessage("Connected to <color=green>" + channelInputfield.text + "</color>");
		// Re-enabled so the button works again if the connection is later deactivated and
		// reactivated.
		activateButton.enabled = true;
		activateButton.gameObject.SetActive(value: false);
		deactivateButton.gameObject.SetActive(value: true);
		channelInputfield.interactable = false;
	}

	private void OnFailure()
	{
		Debug.LogError("Could not connect to <color=red>" + channelInputfield.text + "</color>");
		PromptMessage("Could not connect to <color=red>" + channelInputfield.text + "</color>");
		// Only the button is re-enabled; the buttons and input stay as they were so the user can
		// retry.
		activateButton.enabled = true;
	}

	public void DeactivateTwitchConnection()
	{
		TwitchManager.Instance.DeactivateStandby();
		PromptMessage("Disconnected.");
		activateButton.gameObject.SetActive(value: true);
		deactivateButton.gameObject.SetActive(value: false);
		channelInputfield.interactable = true;
	}

	private void PromptMessage(string message)
	{
		prompt.text = message;
	}
}
