/*
 * Reports and switches launch at Windows sign-in through one of two mechanisms, chosen by whether
 * the app runs packaged: the package StartupTask, or a value under the current user's Run registry
 * key. SetAsync applies the change and then rereads the state, so callers get what Windows reports
 * rather than what was requested.
 */
using Garvora.Platform;
using Microsoft.Win32;
using System;
using System.Threading.Tasks;

namespace WeldeFen.Session;

/// <summary>
/// Автозапуск раздела с Windows (MSIX = StartupTask "WeldeFenStartup" в
/// Package.appxmanifest; unpackaged desktop = HKCU ..\Run). Состояние
/// StartupTask не сводится к вкл/выкл: то, что выключил пользователь или
/// задала политика, отсюда не меняется.
/// </summary>
public static class WorkAutostart
{
	public const string TaskId = "WeldeFenStartup";
	private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
	private const string ValueName = "WeldeFen";

	/// <summary>Asks Windows for the current autostart state.</summary>
	public static async Task<AutostartState> GetAsync()
	{
		if (!WindowsAppPaths.Package().IsPackaged)
			return new AutostartState(RunEnabled(), true, false);

		try
		{
			var task = await Windows.ApplicationModel.StartupTask.GetAsync(TaskId);
			// The third argument marks packaged mode; the second is true only for Enabled and
			// Disabled, the two states this class can switch itself.
			return task.State switch
			{
				Windows.ApplicationModel.StartupTaskState.Enabled
					or Windows.ApplicationModel.StartupTaskState.EnabledByPolicy =>
					new AutostartState(true, task.State == Windows.ApplicationModel.StartupTaskState.Enabled, true),
				Windows.ApplicationModel.StartupTaskState.Disabled =>
					new AutostartState(false, true, true),
				_ => new AutostartState(false, false, true)
			};
		}
		catch (Exception)
		{
			// A failed StartupTask lookup is reported as off and unchangeable instead of
			// propagating.
			return new AutostartState(false, false, true);
		}
	}

	/// <summary>Turns autostart on or off and returns the actual resulting state.</summary>
	public static async Task<AutostartState> SetAsync(bool enabled)
	{
		if (!WindowsAppPaths.Package().IsPackaged)
		{
			SetRun(enabled);
			return new AutostartState(RunEnabled(), true, false);
		}
		try
		{
			var task = await Windows.ApplicationModel.StartupTask.GetAsync(TaskId);
			// Only a plain Disabled task is asked to enable and only a plain Enabled one is
			// disabled; other states are left as they are, and RequestEnableAsync can still leave
			// it off, hence the reread below.
			if (enabled && task.State == Windows.ApplicationModel.StartupTaskState.Disabled)
				await task.RequestEnableAsync();
			else if (!enabled && task.State == Windows.ApplicationModel.StartupTaskState.Enabled)
				task.Disable();
		}
		catch (Exception) { /* ниже вернёт актуальное состояние */ }
		return await GetAsync();
	}

	private static bool RunEnabled()
	{
		try
		{
			using var k = Registry.CurrentUser.OpenSubKey(RunKey);
			// Counts as enabled only when the stored command contains this executable's path,
			// case-insensitively, so a value pointing at another copy reads as off.
			return k?.GetValue(ValueName) is string s
				&& s.Contains(ExePath(), StringComparison.OrdinalIgnoreCase);
		}
		catch (Exception ex) when (ex is System.IO.IOException or UnauthorizedAccessException or System.Security.SecurityException)
		{
			return false;
		}
	}

	private static void SetRun(bool enabled)
	{
		try
		{
			using var k = Registry.CurrentUser.CreateSubKey(RunKey);
			if (k is null) return;
			// The path is quoted so spaces survive; deleting an absent value does nothing.
			if (enabled)
				k.SetValue(ValueName, "\"" + ExePath() + "\" --minimized");
			else
				k.DeleteValue(ValueName, throwOnMissingValue: false);
		}
		catch (Exception ex) when (ex is System.IO.IOException or UnauthorizedAccessException or System.Security.SecurityException) { }
	}

	/// <summary>
	/// Falls back to the base directory when the process path is unavailable.
	/// </summary>
	private static string ExePath()
		=> Environment.ProcessPath ?? System.IO.Path.Combine(AppContext.BaseDirectory, "WeldeFen.exe");
}
