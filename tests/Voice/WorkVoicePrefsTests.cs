/*
 * Saves voice settings through one WorkVoicePrefs instance and checks them through fresh instances
 * on the same path, which shows that each setter writes to the file straight away.
 */
using Garvora.Voice;
using WeldeFen.Voice;
using Xunit;

namespace WeldeFen.Tests.Voice;

public class WorkVoicePrefsTests
{
    [Fact]
    public void Voice_settings_survive_a_reload()
    {
        var path = Path.Combine(Path.GetTempPath(), "wf-voice-" + Guid.NewGuid().ToString("N"), WorkVoicePrefs.FileName);
        var prefs = new WorkVoicePrefs(path);
        // Before anything is saved, the defaults already bind a key to push-to-talk.
        Assert.Equal(VoiceKeyAction.PushToTalk, prefs.Bindings[VoiceKeyBindings.KeyFor(VoiceKeyBindings.Defaults, VoiceKeyAction.PushToTalk)!]);

        prefs.VoiceMode = true;
        prefs.Dnd = true;
        prefs.Volume = 1.7f;
        // A volume of 1.7 reloads as 1, so it is capped at 1.
        Assert.Equal(1f, new WorkVoicePrefs(path).Volume);
        prefs.Volume = 0.5f;
        prefs.Bindings = VoiceKeyBindings.Bind(prefs.Bindings, "Ctrl+F9", VoiceKeyAction.PushToTalk);
        prefs.Bindings = VoiceKeyBindings.Clear(prefs.Bindings, VoiceKeyAction.Next);

        var again = new WorkVoicePrefs(path);
        Assert.True(again.VoiceMode);
        Assert.True(again.Dnd);
        Assert.Equal(0.5f, again.Volume);
        Assert.Equal("Ctrl+F9", VoiceKeyBindings.KeyFor(again.Bindings, VoiceKeyAction.PushToTalk));
        // The lower-cased key also finds the binding, while KeyFor returns the key as it was
        // bound.
        Assert.Equal(VoiceKeyAction.PushToTalk, again.Bindings["ctrl+f9"]);
        Assert.Null(VoiceKeyBindings.KeyFor(again.Bindings, VoiceKeyAction.Next));
        // Clearing the key for Next leaves the other default bindings in place.
        Assert.NotNull(VoiceKeyBindings.KeyFor(again.Bindings, VoiceKeyAction.Repeat));
    }
}
