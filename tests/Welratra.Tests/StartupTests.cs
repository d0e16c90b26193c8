/*
 * Checks start-up and the SYSTEM module against the shared household. It covers the feedback
 * sequence recorded while the fixture started, the discovered groups and their connections, debug
 * logging and the diagnostic prints, and the group and favorite lists sent to the room. It also
 * covers how the running system follows favorite and topology changes made on the speaker side.
 * Signals are read through the fixture, with polling wherever a change arrives asynchronously.
 */
using System.Linq;
using Welratra.Speaker;
using Xunit;

namespace Welratra.Tests
{
    /// <summary>Start-up and the System Engine's jobs.</summary>
    [Collection("System")]
    public class StartupTests
    {
        /// <summary>
        /// Shared with RoomTests through the System collection, so household changes made here stay
        /// in place for any test that runs afterwards.
        /// </summary>
        private readonly SystemFixture _system;

        public StartupTests(SystemFixture system) { _system = system; }

        [Fact]
        public void StartUp_DiscoversBuildsAndConnectsTheGroups()
        {
            string[] feedback = { "SYSTEM.BUSY_FB = 1", "SYSTEM.DISCOVERINGGROUPS_FB = 1", "SYSTEM.DISCOVERINGGROUPS_FB = 0", "SYSTEM.GETTINGFAVORITES_FB = 1", "SYSTEM.GETTINGFAVORITES_FB = 0", "SYSTEM.SYSTEMCOMPLETE_FB = 1" };
            int at = -1;
            foreach (string line in feedback)
            {
                // An ordered check: each IndexOf searches only after the previous match, so the
                // six lines must appear in this order while other lines may fall between them. A
                // missing line, or one that appears only earlier, gives -1.
                at = _system.StartupOutputs.IndexOf(line, at + 1);
                Assert.True(at >= 0, line + " did not follow");
            }
            Assert.Equal("0", _system.Out("SYSTEM", "BUSY_FB"));
            // The first four keys must be in this order; more groups may follow them.
            Assert.Equal(new[] { "Living Room", "Office", "Patio", "Den" }, CallaTo.SystemManager.StaticGroupDictionary.Keys.Take(4));
            Assert.All(CallaTo.SystemManager.StaticGroupDictionary.Values, c => Assert.True(c.deviceConnectionInstance.WebSocket.Connected));
            Assert.Equal("Household_Test", CallaTo.SystemManager.GetStaticGroupDeviceControl("Office").deviceDriverInstance.HouseholdId);
        }

        [Fact]
        public void Diagnostics_DebugLogOnAndOff_AndThePrints()
        {
            _system.In("DEVICE GROUPNAMESELECT Office");
            // Throws away earlier console text so that only the prints caused here are checked.
            _system.TakeConsole();
            _system.In("SYSTEM DEBUG_ON");
            _system.In("DEVICE VOLUMEUP");
            string afterOn = _system.TakeConsole();
            Assert.Contains("Welratra Debug Mode Enabled", afterOn);
            Assert.Contains("Office - Volume Up.", afterOn);
            _system.In("SYSTEM DEBUG_OFF");
            _system.In("DEVICE VOLUMEDOWN");
            string afterOff = _system.TakeConsole();
            Assert.Contains("Welratra Debug Mode Disabled", afterOff);
            // With debug off, the volume-down debug line is no longer printed.
            Assert.DoesNotContain("Volume Down.", afterOff);

            _system.In("SYSTEM PRINT_DISCOVERY_INFO");
            Assert.Contains("Websocket URL: wss://127.0.0.2:1443/websocket/api", _system.TakeConsole());
            _system.In("SYSTEM PRINT_GROUP_TOPOLOGY");
            string topology = _system.TakeConsole();
            Assert.Contains("Group Name: Living Room + Kitchen", topology);
            Assert.Contains("Number Of Players: 2", topology);
            _system.In("SYSTEM PRINT_PLAYER_LIST");
            Assert.Contains("Player Name: Den", _system.TakeConsole());
        }

        [Fact]
        public void GroupAndFavoriteLists_ReachTheRoom()
        {
            Assert.Equal("4", _system.Out("DEVICE", "NUMBEROFGROUPS"));
            // The names are sorted before comparing, so only which four names are present is
            // checked, not their list order.
            Assert.Equal(new[] { "\"Den\"", "\"Living Room + Kitchen\"", "\"Office\"", "\"Patio\"" }, Enumerable.Range(1, 4).Select(i => _system.Out("DEVICE", "GROUPNAMES[" + i + "]")).OrderBy(n => n));
            Assert.Equal("3", _system.Out("DEVICE", "NUMBEROFFAVORITES"));
            Assert.Equal("\"Jazz Radio\"", _system.Out("DEVICE", "FAVORITESNAMES[2]"));
            Assert.Equal("\"Playlist\"", _system.Out("DEVICE", "FAVORITESDESCRIPTIONS[3]"));
            Assert.Equal("\"/art/so-what.jpg\"", _system.Out("DEVICE", "FAVORITESIMAGEURLS[1]"));
        }

        [Fact]
        public void AfterStartUp_FavoritesAreRefreshed_AndTopologyChangesRebuildTheGroups()
        {
            _system.Household.AddFavorite(new Favorite { title = "Morning News", description = "Radio station", @class = "object.item.audioItem.audioBroadcast", uri = "x-welratra-stream:s1001", art = "/art/news.png", station = "s1001" });
            // The favorite is added only on the speaker side and no command is sent, so the module
            // has to pick it up with its own refresh, within 25 s, as the fourth favorite.
            Assert.True(SystemFixture.WaitFor(() => _system.Out("DEVICE", "NUMBEROFFAVORITES") == "4", 25000));
            Assert.Equal("\"Morning News\"", _system.Out("DEVICE", "FAVORITESNAMES[4]"));

            Player kitchen = _system.Household.Player("Kitchen");
            // Making Kitchen standalone adds a fifth group, which must get its own device control
            // with a connected WebSocket.
            _system.Household.BecomeStandalone(kitchen);
            Assert.True(SystemFixture.WaitFor(() => _system.Out("DEVICE", "NUMBEROFGROUPS") == "5"));
            Assert.Contains("\"Kitchen\"", Enumerable.Range(1, 5).Select(i => _system.Out("DEVICE", "GROUPNAMES[" + i + "]")));
            Assert.True(SystemFixture.WaitFor(() => CallaTo.SystemManager.GetStaticGroupDeviceControl("Kitchen") != null
                && CallaTo.SystemManager.GetStaticGroupDeviceControl("Kitchen").deviceConnectionInstance.WebSocket.Connected));

            // Joining Kitchen back to Living Room returns to four groups, with the combined name
            // listed again.
            _system.Household.Join(kitchen, _system.Household.Player("Living Room").Uuid);
            Assert.True(SystemFixture.WaitFor(() => _system.Out("DEVICE", "NUMBEROFGROUPS") == "4" && Enumerable.Range(1, 4).Any(i => _system.Out("DEVICE", "GROUPNAMES[" + i + "]") == "\"Living Room + Kitchen\"")));
        }
    }
}
