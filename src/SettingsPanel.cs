/*
 * Settings panel referencing the controls for each option, grouped under inspector headers for
 * game, camera, audio and video sections, with a back button at the end. Each option pairs a
 * ShellUIButton with its value control: a Toggle for on/off settings such as chat, invert camera,
 * subtitles, fullscreen, SSAO and bloom; a Scrollbar for mouse and analog sensitivity and music,
 * voice and SFX volume; a Text for quality and resolution. Erase profile, revert to defaults and
 * apply graphics have a button only. The first field of each section carries two Header
 * attributes, the section name and the option name.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsPanel : Panel
{
	// Chat
	[Header("Chat")]
	[Header("GAME")]
	public ShellUIButton	ChatButton;
	public Toggle			ChatToggle;

	// Erase profile
	[Header("Erase Profile")]
	public ShellUIButton	ResetProfileButton;

	// Revert defaults
	[Header("Reset to Defaults")]
	public ShellUIButton	RevertToDefaultsButton;

	// Invert camera
	[Header("Invert")]
	[Header("CAMERA")]
	public ShellUIButton	InvertCameraButton;
	public Toggle			InvertCameraToggle;

	// Mouse hip sensitivity
	[Header("Mouse Sensitivity")]
	public ShellUIButton	MouseSensitivityButton;
    public Scrollbar        MouseSensitivityScrollbar;

	// Analog hip sensitivity
	[Header("Analog Sensitivity")]
	public ShellUIButton	AnalogSensitivityButton;
	public Scrollbar		AnalogSensitivityScrollbar;

	// Subtitles
	[Header("Subtitles")]
	[Header("AUDIO")]
	public ShellUIButton	SubtitlesButton;
	public Toggle			SubtitlesToggle;

	// Music volume
	[Header("Music Volume")]
	public ShellUIButton	MusicVolumeButton;
	public Scrollbar		MusicVolumeScrollbar;

	// Voice volume
	[Header("Voice Volume")]
	public ShellUIButton	VoiceVolumeButton;
	public Scrollbar		VoiceVolumeScrollbar;

	// Game volume
	[Header("SFX Volume")]
	public ShellUIButton	SFXVolumeButton;
	public Scrollbar		SFXVolumeScrollbar;

	// Apply front and back buffer sizes
	[Header("Apply")]
	[Header("VIDEO")]
	public ShellUIButton	ApplyGraphicsButton;

	// Fullscreen
	[Header("Fullscreen")]
	public ShellUIButton	FullscreenButton;
	public Toggle			FullscreenToggle;

	// Graphics
	[Header("Graphics")]
	public ShellUIButton	QualityButton;
	/// <summary>
	/// Quality and resolution show their current value through a Text label rather than a Toggle or
	/// Scrollbar.
	/// </summary>
	public Text				QualityLabel;

	// Resolution
	[Header("Resolution")]
	public ShellUIButton	ResolutionButton;
	public Text				ResolutionText;

	// SSAO Toggle
	[Header("SSAO")]
	public ShellUIButton	SSAOButton;
	public Toggle			SSAOToggle;

	// Bloom Toggle
	[Header("Bloom")]
	public ShellUIButton	BloomButton;
	public Toggle			BloomToggle;

	// Back
	[Header("ETC")]
	public ShellUIButton	BackButton;
}
