/*
 * Each test gets a new SettingsBlock, because xUnit builds a new class instance per test, and the
 * constructor points Communication.SettingPtrAddress at it before GlobalAccessPointers.Init. From
 * then on, GlobalAccessPointers reads and writes that block's native memory. The tests work in
 * both directions: they act on the runtime side (PressKey, ShowSettings, Trackers) and check what
 * the program sees, or they call the program side and read the values back from the block.
 */
using Hmd64Runtime;
using RoomCalibration;
using Xunit;

namespace RoomCalibration.Tests
{
    // The settings exchange of Bindings.cs against the stand-in's settings block,
    // joined as AppLoader.ReinitShit joins it.
    public unsafe class BindingsTests
    {
        SettingsBlock runtime = new SettingsBlock();

        public BindingsTests()
        {
            Communication.SettingPtrAddress = runtime.Address;
            GlobalAccessPointers.Init();
        }

        [Fact]
        public void KeySetCallbackReceivesTheKeyTheRuntimeWrote()
        {
            string shown = null;
            GlobalAccessPointers.KeySetCallback = text => shown = text;

            // PressKey writes "F9" into the key text and then calls the callback slot the program
            // filled. The test passes only if that slot reads the text and hands it to
            // KeySetCallback.
            runtime.PressKey("F9");

            Assert.Equal("F9", shown);
        }

        [Fact]
        public void DefaultsWritesEveryDefaultIntoTheRuntimeAndShowsThem()
        {
            int shown = 0;
            // The first delegate is counted: Defaults is expected to call it once, and the
            // runtime's ShowSettings slot is expected to reach it again.
            GlobalAccessPointers.AttachControls(() => shown++, null);

            GlobalAccessPointers.Defaults();

            SettingPointers* v = runtime.Values;
            // Each default differs from the stub's starting value, for example artid going from 1
            // to 0 and artport from 5001 to 5000. Any field Defaults skips therefore fails its
            // assertion.
            Assert.Equal(0, *v->artid);
            Assert.Equal(5000, *v->artport);
            Assert.Equal("localhost:801", GlobalAccessPointers.readBytes(v->viconip));
            Assert.Equal(1, *v->lighthouseid);
            Assert.Equal(1, *v->resolution);
            Assert.False(*v->autoipdk);
            Assert.True(*v->nativekeys);
            Assert.Equal(new[] { 0.0f, 0.2f, 0.04f, 0.04f }, new[] { *v->fade_fov, *v->fade_smt, *v->fade_v, *v->fade_h });
            Assert.Equal(new[] { 0.0f, 0.32f, 90.0f, -0.015f }, new[] { *v->separation, *v->center3d, *v->size, *v->camoffset });
            Assert.Equal(0, *v->artaxes);
            Assert.Equal("127.0.0.1", GlobalAccessPointers.readBytes(v->optitrackip));
            Assert.Equal(0, *v->optitrackcast);
            Assert.Equal(1, *v->optitrackid);
            Assert.False(*v->advancedIPDDebug);
            Assert.Equal(1, shown);

            runtime.ShowSettings();
            Assert.Equal(2, shown);
        }

        [Fact]
        public void TrackerListIsRefreshedOnlyByGetAvailable()
        {
            int[] ids;
            runtime.Trackers = new[] { 3, 5 };
            // Here RefreshTrackers writes the count 2 at index 0 and then 3 and 5 after it, which
            // come back as ids.
            Assert.True(GlobalAccessPointers.GetAvailable(out ids));
            Assert.Equal(new[] { 3, 5 }, ids);

            runtime.Trackers = new[] { 7 };
            // Without a refresh, the list written earlier stays in place, so the new tracker 7 is
            // not seen.
            Assert.True(GlobalAccessPointers.GetAvailableNoRefresh(out ids));
            Assert.Equal(new[] { 3, 5 }, ids);

            // With no tracker pointer, both readers report failure.
            GlobalAccessPointers.settingPointers.available_trackers = null;
            Assert.False(GlobalAccessPointers.GetAvailable(out ids));
            Assert.False(GlobalAccessPointers.GetAvailableNoRefresh(out ids));
        }
    }
}
