/*
 * Drives the Grouping Engine through the shared SystemFixture, sending text commands with In and
 * reading the current value of a named output with Out, then checks the page it builds against the
 * household the fixture runs. Row numbers are never hard-coded: GroupRow and PlayerRow look them
 * up by name after each page opening, because regrouping changes which group sits in which row.
 * Regroup chains OpenPage, the selections, DONE and two waits, so every step after it sees a
 * settled household. Each test that joins players undoes its joins before it ends, because later
 * tests in the class expect the starting groups.
 */
using System.Linq;
using CallaTo;
using Welratra.Speaker;
using Xunit;

namespace Welratra.Tests
{
    /// <summary>The Grouping Engine's jobs and the rules they rest on.</summary>
    [Collection("System")]
    public class GroupingTests
    {
        private readonly SystemFixture _system;

        /// <summary>
        /// xUnit hands the same SystemFixture to every class in the "System" collection, so the
        /// household state left by one test is what the next one starts from.
        /// </summary>
        public GroupingTests(SystemFixture system) { _system = system; }

        /// <summary>
        /// Serial outputs come back quoted, such as "\"Office\"", and digital feedback comes back
        /// as "1" or "0".
        /// </summary>
        private string Out(string signal) { return _system.Out("GROUPING", signal); }

        private static void Wait(System.Func<bool> condition, int timeoutMs = 10000)
        {
            // Fails the test when the condition is still false after the timeout, which defaults
            // to ten seconds.
            Assert.True(SystemFixture.WaitFor(condition, timeoutMs));
        }

        private void OpenPage()
        {
            // Waits until the system reports complete and group discovery is idle, so the rows
            // read next describe the current groups.
            Wait(() => _system.Out("SYSTEM", "SYSTEMCOMPLETE_FB") == "1" && Out("DISCOVERINGGROUPS_FB") == "0");
            // SHOWGROUPINGPAGE toggles the page, as the last lines of the first test show, so an
            // open page is closed first and the next press always opens a freshly filled page.
            if (Out("GROUPINGPAGE_FB") == "1") _system.In("GROUPING SHOWGROUPINGPAGE");
            _system.In("GROUPING SHOWGROUPINGPAGE");
            Assert.Equal("1", Out("GROUPINGPAGE_FB"));
        }

        /// <summary>The page's row of the group whose first player is the coordinator.</summary>
        private int GroupRow(string coordinator)
        {
            // Rows are numbered from 1 and column 1 holds the coordinator's quoted name; First
            // throws when no row matches, which fails the test.
            return Enumerable.Range(1, int.Parse(Out("NUMBEROFGROUPS"))).First(i => Out("PLAYER1NAME[" + i + "]") == "\"" + coordinator + "\"");
        }

        private int PlayerRow(string player)
        {
            return Enumerable.Range(1, int.Parse(Out("NUMBEROFPLAYERS"))).First(i => Out("PLAYERNAMES[" + i + "]") == "\"" + player + "\"");
        }

        /// <summary>Opens the player page of a group, toggles the players, pushes DONE and waits for the rebuilt groups.</summary>
        private void Regroup(string coordinator, params string[] toggled)
        {
            // Each step depends on the one before it: the page must be open for SELECTGROUP to
            // find a row, and SELECTGROUP must open the player page before players can be toggled.
            OpenPage();
            _system.In("GROUPING SELECTGROUP[" + GroupRow(coordinator) + "]");
            foreach (string player in toggled) _system.In("GROUPING SELECTPLAYER[" + PlayerRow(player) + "]");
            // Drains the buffered outputs so that the next wait can only match a discovery started
            // by this DONE.
            _system.TakeOutputs();
            _system.In("GROUPING DONE");
            // Waiting for discovery to start before waiting for it to end keeps the next condition
            // from passing on the idle state left over from before DONE.
            Wait(() => _system.TakeOutputs().Contains("GROUPING.DISCOVERINGGROUPS_FB = 1"));
            Wait(() => _system.Out("SYSTEM", "SYSTEMCOMPLETE_FB") == "1" && Out("BUSY_FB") == "0" && Out("DISCOVERINGGROUPS_FB") == "0");
        }

        [Fact]
        public void GroupingPage_ListsGroupsPlayersAndWhatTheyPlay()
        {
            // The starting household has four groups for five players, with Kitchen joined to
            // Living Room; a joined player shows as "+ Kitchen", and a group with one player has
            // an empty second column.
            OpenPage();
            Assert.Equal("4", Out("NUMBEROFGROUPS"));
            int living = GroupRow("Living Room"), office = GroupRow("Office");
            Assert.Equal("\"+ Kitchen\"", Out("PLAYER2NAME[" + living + "]"));
            Assert.Equal("\"\"", Out("PLAYER2NAME[" + office + "]"));
            // The now-playing columns of a row mirror the coordinator's DeviceDriver, so the
            // expected values are read from that driver rather than written out.
            DeviceDriver officeDriver = SystemManager.GetStaticGroupDeviceControl("Office").deviceDriverInstance;
            Assert.Equal("\"" + officeDriver.NowPlayingTrackName + "\"", Out("GROUPNOWPLAYING[" + office + "]"));
            Assert.Equal("\"" + officeDriver.NowPlayingImageURL + "\"", Out("GROUPNOWPLAYINGIMAGEURL[" + office + "]"));
            Assert.Equal(officeDriver.IsPlaying ? "1" : "0", Out("GROUPISPLAYING[" + office + "]"));
            Assert.Equal("5", Out("NUMBEROFPLAYERS"));
            // The player list has no fixed order, so the names are sorted before they are
            // compared.
            Assert.Equal(new[] { "Den", "Kitchen", "Living Room", "Office", "Patio" }, Enumerable.Range(1, 5).Select(i => Out("PLAYERNAMES[" + i + "]").Trim('"')).OrderBy(n => n));

            _system.In("GROUPING SHOWGROUPINGPAGE");
            Assert.Equal("0", Out("GROUPINGPAGE_FB"));
        }

        [Fact]
        public void Regroup_PlayersJoinAndLeave_AndTheGroupsAreRebuilt()
        {
            // Selecting a group marks only its current members on the player page; Den is then
            // toggled on but the choice is cancelled.
            OpenPage();
            _system.In("GROUPING SELECTGROUP[" + GroupRow("Office") + "]");
            Assert.Equal("1", Out("PLAYERPAGE_FB"));
            Assert.Equal("1", Out("PLAYERSELECTED[" + PlayerRow("Office") + "]"));
            Assert.Equal("0", Out("PLAYERSELECTED[" + PlayerRow("Den") + "]"));
            Assert.Equal("\"" + SystemManager.GetStaticGroupDeviceControl("Office").deviceDriverInstance.NowPlayingTrackName + "\"", Out("PLAYERPAGENOWPLAYINGINFO[1]"));
            _system.In("GROUPING SELECTPLAYER[" + PlayerRow("Den") + "]");
            Assert.Equal("1", Out("PLAYERSELECTED[" + PlayerRow("Den") + "]"));

            _system.TakeOutputs();
            _system.In("GROUPING CANCEL");
            Assert.Equal("0", Out("PLAYERPAGE_FB"));
            // CANCEL closes the player page without regrouping and still republishes the groups'
            // now-playing outputs.
            Assert.Contains(_system.TakeOutputs(), l => l.StartsWith("GROUPING.GROUPNOWPLAYING["));
            Assert.NotSame(_system.Household.Group("Office"), _system.Household.Group("Den"));

            // Toggling Den joins it to Office; toggling it again removes it, which leaves the
            // starting four groups.
            Regroup("Office", "Den");
            Assert.Same(_system.Household.Group("Office"), _system.Household.Group("Den"));
            // The DEVICE module lists groups in no fixed order, so every row is scanned for the
            // joined name.
            Wait(() => Enumerable.Range(1, 4).Any(i => _system.Out("DEVICE", "GROUPNAMES[" + i + "]") == "\"Office + Den\"") && _system.Out("DEVICE", "NUMBEROFGROUPS") == "3");
            OpenPage();
            Assert.Equal("\"+ Den\"", Out("PLAYER2NAME[" + GroupRow("Office") + "]"));

            Regroup("Office", "Den");
            Assert.NotSame(_system.Household.Group("Office"), _system.Household.Group("Den"));
            Wait(() => _system.Out("DEVICE", "NUMBEROFGROUPS") == "4");
        }

        [Fact]
        public void Rules_OneDoneAddsAndRemoves_AndAnUnchangedListSendsNothing()
        {
            OpenPage();
            // Toggling Den twice leaves the list unchanged, and SELECTPLAYER[9] lies past the five
            // players, so DONE has nothing to send and BUSY_FB never rises.
            _system.In("GROUPING SELECTGROUP[" + GroupRow("Office") + "]");
            _system.In("GROUPING SELECTPLAYER[" + PlayerRow("Den") + "]");
            _system.In("GROUPING SELECTPLAYER[" + PlayerRow("Den") + "]");
            _system.In("GROUPING SELECTPLAYER[9]");
            _system.TakeOutputs();
            _system.In("GROUPING DONE");
            Assert.DoesNotContain("GROUPING.BUSY_FB = 1", _system.TakeOutputs());

            // A group row past the four groups still opens the player page, but no player is
            // marked selected.
            _system.In("GROUPING SELECTGROUP[9]");
            Assert.Equal("1", Out("PLAYERPAGE_FB"));
            Assert.DoesNotContain(_system.TakeOutputs(), l => l.StartsWith("GROUPING.PLAYERSELECTED"));

            Regroup("Office", "Den");
            // One DONE can remove Den and add Patio at once; the last Regroup removes Patio and
            // leaves Office on its own.
            Regroup("Office", "Den", "Patio");
            Assert.Same(_system.Household.Group("Office"), _system.Household.Group("Patio"));
            Assert.Single(_system.Household.Group("Den").Members);
            Regroup("Office", "Patio");
            Assert.Single(_system.Household.Group("Office").Members);
        }

        [Fact]
        public void Rules_AnUnreachablePlayer_IsLoggedWithoutAnAnswer()
        {
            // Uses a GroupingUI of its own whose driver is named "Unit", so the log line it writes
            // begins with that name.
            var grouping = new GroupingUI { DeviceInstance = new DeviceDriver { GroupName = "Unit" } };
            _system.TakeConsole();
            SystemManager.LoggingEnabled = true;
            try
            {
                // The device description URL points at loopback, and the test expects nothing to
                // answer there.
                grouping.RemovePlayerFromGroup("http://127.0.0.1:9/xml/device_description.xml");
                string console = "";
                // TakeConsole drains what has been written so far, so the text is gathered across
                // polls until the log line appears.
                Wait(() => (console += _system.TakeConsole()).Contains("UnitGrouping UI - Data Received: "));
            }
            finally
            {
                // Logging is switched off in finally so that later tests do not run with it on.
                SystemManager.LoggingEnabled = false;
            }
        }

        [Fact]
        public void Rules_PlayerNameColumns_ForOneToMoreThanThreePlayers()
        {
            // Joins go straight through the household here instead of through the page, to build
            // groups of three and four players.
            Household household = _system.Household;
            string office = household.Player("Office").Uuid;
            household.Join(household.Player("Den"), office);
            household.Join(household.Player("Patio"), office);
            Wait(() => _system.Out("DEVICE", "NUMBEROFGROUPS") == "2");
            OpenPage();
            int row = GroupRow("Office");
            // A group of three fills three columns and leaves the fourth empty.
            Assert.Equal(new[] { "\"Office\"", "\"+ Den\"", "\"+ Patio\"", "\"\"" }, new[] { 1, 2, 3, 4 }.Select(c => Out("PLAYER" + c + "NAME[" + row + "]")));

            household.Join(household.Player("Living Room"), office);
            Wait(() => Enumerable.Range(1, 2).Any(i => _system.Out("DEVICE", "GROUPNAMES[" + i + "]") == "\"Kitchen\""));
            OpenPage();
            row = GroupRow("Office");
            // A group of four keeps the coordinator and the first member, then counts the other
            // two as "+ 2 More" and shows "..." in the last column.
            Assert.Equal(new[] { "\"Office\"", "\"+ Den\"", "\"+ 2 More\"", "\"...\"" }, new[] { 1, 2, 3, 4 }.Select(c => Out("PLAYER" + c + "NAME[" + row + "]")));

            // Restores the starting household: Den, Patio and Living Room stand alone again, and
            // Kitchen rejoins Living Room.
            foreach (string name in new[] { "Den", "Patio", "Living Room" }) household.BecomeStandalone(household.Player(name));
            household.Join(household.Player("Kitchen"), household.Player("Living Room").Uuid);
            Wait(() => _system.Out("DEVICE", "NUMBEROFGROUPS") == "4" && Enumerable.Range(1, 4).Any(i => _system.Out("DEVICE", "GROUPNAMES[" + i + "]") == "\"Living Room + Kitchen\""));
        }
    }
}
