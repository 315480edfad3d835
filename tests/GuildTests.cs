/*
 * Plays the guild features through their popups against the seeded guilds and accounts, checking
 * both what the client shows and what the harness server stores. Most tests boot, switch accounts
 * with SignIn (which restarts the game into the chosen account), open a guild view and act on it.
 * Alert and Confirm answer the modal popups those actions raise. Nearly every step waits through
 * RunUntil rather than a fixed number of frames, because results come back from the server
 * asynchronously. The helpers at the end share that pattern: find the popup on top, wait for its
 * data, then give it one more frame before reading labels.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// The guild jobs, played through their popups against the seeded guilds: Iron Wolves (gu1 master,
/// gu2 member, Open, aether, relics, raids and the four event keys), Silent Owls (gu4, Approval)
/// and Crowded Hall (full). gu3 and gu7 (200 coins) have no guild.
/// </summary>
public class GuildTests
{
    /// <summary>
    /// Runs on a fresh account with no guild. The search recommends the two guilds that can be
    /// joined and leaves the full one out.
    /// </summary>
    [Fact]
    public void SearchRefusesShortNamesReportsUnknownOnesOpensAFoundGuildAndRecommendsOpenGuilds()
    {
        using (GameHarness game = new GameHarness())
        {
            game.Boot();
            GuildSearchPopup search = GuildEditPopup.Open(false).SearchContainer.GetComponent<GuildSearchPopup>();
            game.RunUntil(() => search.ScrollContentContainer.transform.childCount > 0);
            List<string> recommended = new List<string>();
            foreach (Transform row in search.ScrollContentContainer.transform)
            {
                recommended.Add(Text(row.GetComponent<GuildInfoEntry>().GuildName));
            }
            Assert.Equal(new[] { "Iron Wolves", "Silent Owls" }, recommended);
            // Switching to the create tab and back must bring back the same two recommendations,
            // with the search prompt hidden.
            search.GEP.OnCreateTabClicked();
            search.GEP.OnSearchTabClicked();
            game.RunUntil(() => !search.SearchTextGO.activeSelf);
            Engine.Frame();
            Assert.Equal(2, search.ScrollContentContainer.transform.childCount);

            // " Owl " is refused as too short, so length is counted after the surrounding spaces
            // are trimmed: only 3 characters remain.
            Type(search.GuildNameSearchInputGO, " Owl ");
            search.OnSearchClicked();
            Assert.Equal(HB.Loc("guildpopup_search_notenoughcharacters"), Alert(game));

            // The error label is hidden first, so that the wait below only passes once this
            // search's own error shows.
            search.ErrorText.SetActive(false);
            Type(search.GuildNameSearchInputGO, "Nobody Here");
            search.OnSearchClicked();
            game.RunUntil(() => search.ErrorText.activeSelf);
            Assert.Null(ServiceLocator.Popups.GetShownPopup<GuildManagementPopup>());

            // The lower-case name still finds Iron Wolves, so the name search ignores case.
            Type(search.GuildNameSearchInputGO, "iron wolves");
            search.OnSearchClicked();
            GuildManagementPopup view = ShownView(game);
            Assert.Equal("Iron Wolves", Text(view.GuildNameTextGO));
            Assert.True(view.JoinButtonGO.activeSelf);
        }
    }

    /// <summary>
    /// gu7 holds 200 coins and creating a guild costs 300. The offer popup's AmountRequired of 300
    /// is that cost. gu3 then pays it: the 19500 checked afterwards is what remains.
    /// </summary>
    [Fact]
    public void CreatingAGuildRefusesShortNamesSwearWordsAndTooFewCoinsThenTakesTheCoinsAndJoinsItsChat()
    {
        using (GameHarness game = new GameHarness())
        {
            game.Boot();
            SignIn(game, "gu7");
            GuildCreationPopup form = CreateForm();
            // "Abc " trims to 3 characters and is refused by the 4-character minimum.
            Type(form.GuildNameInputGO, "Abc ");
            form.OnCreateClicked();
            Assert.Equal("Please enter a guild name with atleast 4 characters", Alert(game));
            Type(form.GuildNameInputGO, "Shit Kickers");
            form.OnCreateClicked();
            Assert.Contains("inappropriate word", Alert(game));
            Type(form.GuildNameInputGO, "Poor Folk");
            form.OnCreateClicked();
            Assert.Equal(300, Shown<OutOfResourcePopupBehavior>(game).AmountRequired);

            SignIn(game, "gu3");
            form = CreateForm();
            Type(form.GuildNameInputGO, "Night Watch");
            form.OnCreateClicked();
            GuildManagementPopup view = ShownView(game);
            Assert.Equal("Night Watch", Text(view.GuildNameTextGO));
            Assert.Equal(19500, GameState.Player.GetResourceValue("e_resource_coin"));
            Guild guild = GameState.Player.Guild;
            // The creator is stored on the server as the guild's MASTER.
            Assert.Equal("MASTER", Server(game, "guilds", guild.GuildId, "members", "gu3")["role"]);
            Assert.Equal(HB.Loc("guildpopup_management_guildcreatedtitle"), Alert(game, true));
            view.SendMessage("OnCloseClicked");
            // After the view closes, the guild room in chat shows the creator's join line. The
            // chat's Alliance channel is the guild's real-time channel.
            GuildChat(game, "Corin joined our Guild");
            Assert.Equal(guild.RealTimeChannel, ServiceLocator.Chat.ChatConfiguration.ChannelByName["Alliance"].ChannelId);
        }
    }

    /// <summary>
    /// gu1 is the Iron Wolves master. A description with a swear word is refused. The good edits
    /// are then confirmed. Signing in again reloads the guild, so the form shows what the server
    /// saved, not what was typed.
    /// </summary>
    [Fact]
    public void EditingTheGuildSavesMotdDescriptionPolicyAndBannerButRefusesASwearWord()
    {
        using (GameHarness game = new GameHarness())
        {
            game.Boot();
            SignIn(game, "gu1");
            GuildCreationPopup form = GuildEditPopup.Open(true).EditContainer.GetComponent<GuildCreationPopup>();
            // The swear word is caught in the description as well as in the name.
            Type(form.GuildDescInputGO, "No bastard gets in");
            form.OnEditConfirmClicked();
            Assert.Contains("inappropriate word", Alert(game));

            Type(form.MOTDInputGO, "Muster at dawn");
            Type(form.GuildDescInputGO, "We hunt at night.");
            form.OnApprovalOptionSelected();
            form.OnBannerClicked();
            // The banner is chosen by tapping the Owl2 entry in the banner picker.
            form.BannerSelectSubPopup.GetComponent<SelectBannerSubPopup>().Banners.Find(b => b.name == "Owl2").GetComponent<tk2dButton>().Tap();
            form.SendMessage("OnEditConfirmClicked");
            ShownView(game);

            SignIn(game, "gu1");
            form = GuildEditPopup.Open(true).EditContainer.GetComponent<GuildCreationPopup>();
            Assert.Equal("Muster at dawn", form.MOTDInputGO.GetComponent<tk2dUITextInput>().Text);
            Assert.Equal("We hunt at night.", form.GuildDescInputGO.GetComponent<tk2dUITextInput>().Text);
            Assert.True(form.PolicyApprovalCheckmarkGO.activeSelf);
            Assert.False(form.PolicyOpenCheckmarkGO.activeSelf);
            Assert.Equal("Owl2", form.CurrentHeraldChoice);
        }
    }

    /// <summary>
    /// gu2 is made an officer only long enough to open the edit form, then demoted on the server
    /// before confirming. The server then refuses the edit, and the client keeps the old message of
    /// the day.
    /// </summary>
    [Fact]
    public void AnEditTheServerRefusesLeavesTheGuildAsItWas()
    {
        using (GameHarness game = new GameHarness())
        {
            game.Boot();
            Server(game, "guilds", "g_iron_wolves", "members", "gu2")["role"] = "OFFICER";
            SignIn(game, "gu2");
            GuildCreationPopup form = GuildEditPopup.Open(true).EditContainer.GetComponent<GuildCreationPopup>();
            Server(game, "guilds", "g_iron_wolves", "members", "gu2")["role"] = "MEMBER";
            Type(form.MOTDInputGO, "Muster at dawn");
            form.OnEditConfirmClicked();
            OKPopupBehavior alert = Shown<OKPopupBehavior>(game);
            Assert.Equal("You do not have edit privileges.", alert.Body);
            Assert.Equal("Raid the golem before the weekend!", GameState.Player.Guild.GuildMOTD);
        }
    }

    /// <summary>
    /// Right after opening, the view's guild has not arrived yet, so LinkedGuild is still null when
    /// the back key is handled. The back key must reopen the guild search.
    /// </summary>
    [Fact]
    public void TheBackKeyOnAGuildStillLoadingReopensTheSearch()
    {
        using (GameHarness game = new GameHarness())
        {
            game.Boot();
            GuildManagementPopup view = GuildManagementPopup.OpenWithGuildID("g_silent_owls");
            Engine.Frame();
            Assert.Null(view.LinkedGuild);
            view.HandleEscapeIntent();
            Shown<GuildEditPopup>(game);
        }
    }

    /// <summary>
    /// The fresh account tries the full guild and is refused. It joins the open guild as MEMBER and
    /// leaves it after confirming. It then asks to join the approval guild. gu4, that guild's
    /// master, declines a request planted for gu7 and accepts this player's. A master cannot then
    /// leave the guild.
    /// </summary>
    [Fact]
    public void APlayerJoinsAnOpenGuildLeavesItAsksAnApprovalGuildAndItsMasterApprovesOrDeclines()
    {
        using (GameHarness game = new GameHarness())
        {
            game.Boot();
            string me = GameState.Authentication.PlatformUserId;
            GuildManagementPopup view = View(game, "g_crowded_hall");
            view.OnJoinClicked();
            Assert.Equal(HB.Loc("guildpopup_management_guildjoinerrorbody"), Alert(game));

            View(game, "g_iron_wolves").OnJoinClicked();
            game.RunUntil(() => GameState.Player.Guild != null);
            Assert.Equal("MEMBER", Server(game, "guilds", "g_iron_wolves", "members", me)["role"]);
            ShownView(game).OnLeaveButtonClicked();
            Confirm(game);
            // The client drops the guild at once, while the server's member list is waited on.
            Assert.Null(GameState.Player.Guild);
            game.RunUntil(() => !Server(game, "guilds", "g_iron_wolves", "members").ContainsKey(me));

            View(game, "g_silent_owls").OnJoinClicked();
            Assert.Equal(HB.Loc("guildpopup_management_requestsentbody"), Alert(game));
            // A second request is written straight into the server store, so the master has one
            // request to decline and one to accept.
            Server(game, "guilds", "g_silent_owls", "requests")["gu7"] = new Dictionary<string, object>();

            SignIn(game, "gu4");
            view = View(game, "g_silent_owls");
            view.OnPendingClicked();
            view.RenderedInvites.Find(row => row.Member.UserId == "gu7").DeclineButton.Tap();
            Engine.Frame();
            view.RenderedInvites.Find(row => row.Member.UserId == me).AcceptButton.Tap();
            Assert.Equal(HB.Loc("guildpopup_management_newmembertitle"), Alert(game, true));
            Assert.True(Server(game, "guilds", "g_silent_owls", "members").ContainsKey(me));
            // Both requests are gone once one is declined and one accepted.
            game.RunUntil(() => Server(game, "guilds", "g_silent_owls", "requests").Count == 0);

            view.OnLeaveButtonClicked();
            Assert.Equal(HB.Loc("guildpopup_management_cantabandonguildbody"), Alert(game));
        }
    }

    /// <summary>
    /// Each role change or kick goes through a confirmation, then an alert naming the result.
    /// Server, row and roster are then checked.
    /// </summary>
    [Fact]
    public void TheMasterPromotesDemotesAndKicksAMemberAfterConfirming()
    {
        using (GameHarness game = new GameHarness())
        {
            game.Boot();
            SignIn(game, "gu1");
            GuildManagementPopup view = View(game, "g_iron_wolves");
            Row(view, "gu2").OnPromoteClicked();
            Confirm(game);
            Assert.Equal("Brenna is now Officer.", Alert(game));
            Assert.Equal("OFFICER", Server(game, "guilds", "g_iron_wolves", "members", "gu2")["role"]);
            // The member's row updates its role label in place after the promotion.
            Assert.Equal("Officer", Text(Row(view, "gu2").RoleTextGO));

            Row(view, "gu2").OnDemoteClicked();
            Confirm(game);
            Assert.Equal("Brenna is now Member.", Alert(game));

            Row(view, "gu2").OnKickClicked();
            Confirm(game);
            Assert.Equal("Brenna is no longer in Iron Wolves.", Alert(game));
            Assert.False(Server(game, "guilds", "g_iron_wolves", "members").ContainsKey("gu2"));
            Assert.Single(view.RosterMembers);
            // After the kick only one roster row is left, and the scroll area's content length is
            // recomputed to match.
            Assert.Equal(75f * 1.02f, view.ScrollPanel.ContentLength);
        }
    }

    /// <summary>
    /// gu1 sends a line in the guild room and gu2 then sees it, prefixed with the sender's name.
    /// </summary>
    [Fact]
    public void AMessageSentToTheGuildRoomReachesAnotherMember()
    {
        using (GameHarness game = new GameHarness())
        {
            game.Boot();
            SignIn(game, "gu1");
            // An empty line always matches Contains, so this only waits for the guild tab to open.
            ChatView chat = GuildChat(game, "");
            chat.MessageInput.Type("Meet at the golem");
            chat.SendButton.Tap();

            SignIn(game, "gu2");
            GuildChat(game, "Aldric: Meet at the golem");
        }
    }

    /// <summary>
    /// gu1 buys the oak crown without enough aether and is refused. gu1 then buys the tide chalice,
    /// which is stored among the guild's resources and takes its aether cost. After the purchase
    /// the chalice's button reads equip.
    /// </summary>
    [Fact]
    public void AnOfficerBuysARelicWithEnoughAetherAndIsRefusedWithout()
    {
        using (GameHarness game = new GameHarness())
        {
            game.Boot();
            SignIn(game, "gu1");
            GuildRelicsInterior relics = Relics(game);
            Relic(relics, "e_relic_oak_crown").OnBuyEquipClicked();
            Assert.Equal(HB.Loc("guildpopup_not_enough_aether_body"), Alert(game));

            Relic(relics, "e_relic_tide_chalice").OnBuyEquipClicked();
            Dictionary<string, object> aether = Server(game, "guilds", "g_iron_wolves", "resources");
            game.RunUntil(() => aether.ContainsKey("e_relic_tide_chalice") && relics.currentAetherAmounts[0].text == "200");
            Assert.Equal(200.0, aether["e_resource_aether_basic"]);
            Assert.Equal(50.0, aether["e_resource_aether_water"]);
            Assert.False(aether.ContainsKey("e_relic_oak_crown"));
            Assert.Equal(HB.Loc("equip"), Relic(relics, "e_relic_tide_chalice").ButtonLabel.text);
        }
    }

    /// <summary>
    /// The equipped list is the server's own list object, so the waits below see each change the
    /// server makes. The ember idol goes into the free slot, growing the list to 2. The bought tide
    /// chalice then replaces slot 0, while the wolf fang it displaces stays owned with a count of
    /// 1. Choosing slot 1 before the relic also works. A plain member sees every relic's button
    /// disabled.
    /// </summary>
    [Fact]
    public void AnOfficerEquipsARelicIntoAFreeSlotAndSwapsOneInWhileAMembersButtonsAreDisabled()
    {
        using (GameHarness game = new GameHarness())
        {
            game.Boot();
            SignIn(game, "gu1");
            GuildRelicsInterior relics = Relics(game);
            List<object> equipped = (List<object>)Server(game, "guilds", "g_iron_wolves")["relics"];
            Relic(relics, "e_relic_ember_idol").OnBuyEquipClicked();
            game.RunUntil(() => equipped.Count == 2);
            Relic(relics, "e_relic_tide_chalice").OnBuyEquipClicked();
            game.RunUntil(() => Relic(relics, "e_relic_tide_chalice").ButtonLabel.text == HB.Loc("equip"));

            // Choosing the relic first and then tapping slot 0's background swaps it into that
            // slot.
            Relic(relics, "e_relic_tide_chalice").OnBuyEquipClicked();
            relics.RelicBackgrounds[0].GetComponent<tk2dButton>().Tap();
            game.RunUntil(() => (string)equipped[0] == "e_relic_tide_chalice");
            Assert.Equal(new object[] { "e_relic_tide_chalice", "e_relic_ember_idol" }, equipped);
            Assert.Equal(1.0, Server(game, "guilds", "g_iron_wolves", "resources")["e_relic_wolf_fang"]);
            Assert.Equal(HB.Loc("e_relic_tide_chalicefxDesc", "Gear"), relics.RelicDescriptions[0].text);
            Assert.NotEqual(0, relics.RelicAnchors[0].transform.childCount);
            Assert.NotEqual(0, relics.RelicAnchors[1].transform.childCount);

            // Here the slot is chosen before the relic, the reverse order.
            relics.RelicBackgrounds[1].GetComponent<tk2dButton>().Tap();
            Relic(relics, "e_relic_wolf_fang").OnBuyEquipClicked();
            game.RunUntil(() => (string)equipped[1] == "e_relic_wolf_fang");

            SignIn(game, "gu2");
            relics = Relics(game);
            // Rows with an empty relicId are skipped, since only real relics have a buy or equip
            // button.
            Assert.All(relics.VisibleRelics.FindAll(row => row.relicId.Length > 0), row => Assert.False(row.BuyEquipButton.GetComponent<tk2dButton>().enabled));
        }
    }

    /// <summary>
    /// The raid tab lists three startable raids with their statuses and one raid in progress.
    /// Opening the won golem raid pays its rewards. Once the rewards popup is closed, the golem
    /// raid can be started again.
    /// </summary>
    [Fact]
    public void TheRaidTabListsStartableAndRunningRaidsAndAWonRaidsRewardsAreClaimed()
    {
        using (GameHarness game = new GameHarness())
        {
            game.Boot();
            SignIn(game, "gu1");
            GuildManagementPopup view = View(game, "g_iron_wolves");
            view.OnRaidsClicked();
            // The wait is for all three available rows, not just the tab, before statuses are
            // read.
            game.RunUntil(() => view.RaidTab != null && view.RaidTab.AvailableScrollPanel.contentContainer.transform.childCount == 3);
            Engine.Frame();
            Dictionary<string, GuildRaidEntry> available = Raids(view.RaidTab.AvailableScrollPanel);
            Assert.Equal("victory", available["e_raid_cinder_golem"].Status());
            Assert.Equal("failed", available["e_raid_bog_hydra"].Status());
            Assert.Equal("active", available["e_raid_frost_wyrm"].Status());
            GuildRaidEntry running = Assert.Single(Raids(view.RaidTab.ActiveScrollPanel).Values);
            Assert.Equal("e_raid_frost_wyrm", running.RaidID);
            Assert.StartsWith("22h", running.TimeLeftText.text);
            Assert.Equal("2", view.RaidTab.DragonCoins[0].text);

            available["e_raid_cinder_golem"].RaidButton.Tap();
            RaidCompletePopup complete = Shown<RaidCompletePopup>(game);
            game.RunUntil(() => complete.RewardQuantities[0].text == "x1000");
            Assert.Equal(21000, GameState.Player.GetResourceValue("e_resource_coin"));
            Assert.Equal(55, GameState.Player.GetResourceValue("e_resource_premiumgem"));
            complete.OnCloseClicked();
            game.RunUntil(() => Raids(view.RaidTab.AvailableScrollPanel)["e_raid_cinder_golem"].Status() == "available");
        }
    }

    /// <summary>
    /// gu4's guild holds no keys, so the boss button reads Locked. gu1's guild holds keys, so it
    /// reads Unlock. Confirming the unlock sets eventBossNodeUnlocked on the server, turns the
    /// button to Enter and spends keys.
    /// </summary>
    [Fact]
    public void TheBossButtonReadsLockedWithoutKeysUnlockWithThemAndEnterOnceUnlocked()
    {
        using (GameHarness game = new GameHarness())
        {
            game.Boot();
            SignIn(game, "gu4");
            Assert.Equal("Locked", AssaultMap(game).BossEnterText.text);

            SignIn(game, "gu1");
            GuildAssaultMapPopup map = AssaultMap(game);
            Assert.Equal("Unlock", map.BossEnterText.text);
            Assert.Equal(4, map.guildAssaultMapPopupFlagBehavior.FlagNodes.FindAll(flag => flag.name.StartsWith("e_mission_assault_")).Count);
            Assert.Equal("1", map.Key4Text.text);
            map.SendMessage("OnFlagClickedNoLock");
            Confirm(game);
            // Equals is used because the stored value is a boxed bool, and == between two object
            // references would compare references rather than values.
            game.RunUntil(() => Equals(Server(game, "guilds", "g_iron_wolves")["eventBossNodeUnlocked"], true));
            Assert.Equal("Enter", map.BossEnterText.text);
            Assert.Equal("0", map.Key1Text.text);
        }
    }

    /// <summary>
    /// Opening a flag shows its mission box and loads its map under the Gameboard. Closing the box
    /// hides it, shows all four flags again and removes that map. Opening another flag then loads
    /// its own map.
    /// </summary>
    [Fact]
    public void ClosingAnAssaultMissionsBoxShowsAllFlagsAndTheNextFlagOpensItsOwnMap()
    {
        using (GameHarness game = new GameHarness())
        {
            game.Boot();
            SignIn(game, "gu2");
            GuildAssaultMapPopup map = AssaultMap(game);
            GameObject.Find("GuildAssaultMapPopup/e_mission_assault_1/e_mission_assault_1").GetComponent<tk2dButton>().Tap();
            Engine.Frame();
            MissionInfoBoxBehavior box = map.guildAssaultMapPopupFlagBehavior.MissionInfoBox.GetComponent<MissionInfoBoxBehavior>();
            Assert.NotNull(GameObject.Find("GuildAssaultMapPopup/Gameboard/e_map_assault_1_1"));
            box.CloseButton.GetComponent<tk2dButton>().Tap();
            Engine.Frame();
            Assert.False(box.gameObject.activeSelf);
            Assert.Equal(4, map.guildAssaultMapPopupFlagBehavior.FlagNodes.FindAll(flag => flag.name.StartsWith("e_mission_assault_") && flag.activeSelf).Count);
            Assert.Null(GameObject.Find("GuildAssaultMapPopup/Gameboard/e_map_assault_1_1"));

            GameObject.Find("GuildAssaultMapPopup/e_mission_assault_3/e_mission_assault_3").GetComponent<tk2dButton>().Tap();
            Engine.Frame();
            Assert.Equal("Yellow Hollow", box.TitleText.text);
            Assert.NotNull(GameObject.Find("GuildAssaultMapPopup/Gameboard/e_map_assault_3_1"));
            // Unity reports a destroyed object as equal to null, so this also checks that no
            // destroyed map node is left in the list.
            Assert.DoesNotContain(map.guildAssaultMapPopupFlagBehavior.MapNodes, node => node == null);
        }
    }

    /// <summary>
    /// Signs in to a seeded account by email, as the player does; the game restarts into it.
    /// </summary>
    private static void SignIn(GameHarness game, string user)
    {
        // The current game object is kept so the wait below can tell when the game has restarted
        // into a new one.
        object session = ServiceLocator.MainGame;
        EmailLoginPopup login = EmailLoginPopup.Open();
        Engine.Frame();
        login.EmailTextField.Type(user + "@guild.test");
        login.PasswordTextField.Type("guild123");
        // Finishing the keyboard input submits the login form.
        tk2dUIManager.Instance.KeyboardDone();
        Shown<OKPopupBehavior>(game).OnOkClicked();
        // Sign-in has finished only when there is a new game object and the town scene is active.
        game.RunUntil(() => ServiceLocator.MainGame != null && ServiceLocator.MainGame != session && ServiceLocator.SceneManager.getActiveScene() is TownScene);
        Assert.Equal(user, GameState.Authentication.PlatformUserId);
    }

    private static GuildCreationPopup CreateForm()
    {
        GuildEditPopup edit = GuildEditPopup.Open(false);
        edit.OnCreateTabClicked();
        return edit.EditContainer.GetComponent<GuildCreationPopup>();
    }

    /// <summary>
    /// Opens the view on a guild by id and returns once that guild has loaded.
    /// </summary>
    private static GuildManagementPopup View(GameHarness game, string guildId)
    {
        GuildManagementPopup.OpenWithGuildID(guildId);
        return ShownView(game);
    }

    /// <summary>
    /// The guild view on top, once its guild is shown.
    /// </summary>
    private static GuildManagementPopup ShownView(GameHarness game)
    {
        GuildManagementPopup view = Shown<GuildManagementPopup>(game);
        game.RunUntil(() => view.LinkedGuild != null);
        Engine.Frame();
        return view;
    }

    /// <summary>
    /// Returns the roster row for a user id, or null if that user is not in the roster.
    /// </summary>
    private static GuildMemberEntry Row(GuildManagementPopup view, string userId)
    {
        return view.RosterMembers.Find(row => row.Member.UserId == userId);
    }

    /// <summary>
    /// The chat view on its guild tab once that shows the line (the view is rebuilt when the chat
    /// registers again).
    /// </summary>
    private static ChatView GuildChat(GameHarness game, string line)
    {
        ChatView chat = null;
        // The lambda re-reads the chat view and taps the guild tab on every poll, because the view
        // can be rebuilt while waiting.
        game.RunUntil(() =>
        {
            chat = ((WebChatManager)ServiceLocator.Chat).ChatView;
            if (chat != null && chat.AllianceTabButton.gameObject.activeInHierarchy)
            {
                chat.AllianceTabButton.Tap();
                return chat.MessagesText.text.Contains(line);
            }
            return false;
        });
        return chat;
    }

    /// <summary>
    /// Opens gu1's guild view on its relics tab. The wolf fang row appearing is the sign that the
    /// relic list has been filled.
    /// </summary>
    private static GuildRelicsInterior Relics(GameHarness game)
    {
        GuildManagementPopup view = View(game, "g_iron_wolves");
        view.OnRelicsClicked();
        game.RunUntil(() => view.RelicsTab != null && Relic(view.RelicsTab, "e_relic_wolf_fang") != null);
        return view.RelicsTab;
    }

    /// <summary>
    /// Returns the visible row for a relic id, or null if it is not listed.
    /// </summary>
    private static GuildRelicEntry Relic(GuildRelicsInterior relics, string relicId)
    {
        return relics.VisibleRelics.Find(row => row.relicId == relicId);
    }

    /// <summary>
    /// Maps each row in a raid list to its RaidID; if two rows share an id, the later one is kept.
    /// </summary>
    private static Dictionary<string, GuildRaidEntry> Raids(tk2dUIScrollableArea list)
    {
        Dictionary<string, GuildRaidEntry> rows = new Dictionary<string, GuildRaidEntry>();
        foreach (Transform row in list.contentContainer.transform)
        {
            rows[row.GetComponent<GuildRaidEntry>().RaidID] = row.GetComponent<GuildRaidEntry>();
        }
        return rows;
    }

    /// <summary>
    /// Opens the signed-in player's guild view through the guild-event entry point, then taps its
    /// assault map button. It waits until the boss button's text is set before returning the map.
    /// </summary>
    private static GuildAssaultMapPopup AssaultMap(GameHarness game)
    {
        GuildManagementPopup.ViewForGuildEvent(false);
        ShownView(game).EventsContainerGO.GetComponent<GuildEventsInterior>().AssaultMapButton.Tap();
        GuildAssaultMapPopup map = Shown<GuildAssaultMapPopup>(game);
        game.RunUntil(() => map.BossEnterText.text.Length > 0);
        Engine.Frame();
        return map;
    }

    /// <summary>
    /// Waits until a popup of the type is on top and returns it.
    /// </summary>
    private static T Shown<T>(GameHarness game) where T : PopupBehavior
    {
        game.RunUntil(() => ServiceLocator.Popups.GetShownPopup<T>() != null);
        return ServiceLocator.Popups.GetShownPopup<T>();
    }

    /// <summary>
    /// The shown alert's body (or title), once it is read and closed.
    /// </summary>
    private static string Alert(GameHarness game, bool title = false)
    {
        OKPopupBehavior alert = Shown<OKPopupBehavior>(game);
        // The alert is closed before its text is returned, so the next popup can come up. The
        // fields are still readable on the closed alert.
        alert.OnOkClicked();
        Engine.Frame();
        return title ? alert.Title : alert.Body;
    }

    /// <summary>
    /// Taps yes on the delayed confirmation as soon as it takes the tap.
    /// </summary>
    private static void Confirm(GameHarness game)
    {
        DelayedConfirmPopup confirm = Shown<DelayedConfirmPopup>(game);
        game.RunUntil(() =>
        {
            // A destroyed popup converts to false, so the tap is repeated on each poll until the
            // confirmation closes; early taps during its delay do not close it.
            if (confirm)
            {
                confirm.YesButton.Tap();
            }
            return !confirm;
        });
    }

    private static void Type(GameObject field, string text)
    {
        field.GetComponent<tk2dUITextInput>().Type(text);
    }

    private static string Text(GameObject label)
    {
        return label.GetComponent<tk2dTextMesh>().text;
    }

    /// <summary>
    /// Walks a path of keys through the server store, starting at the named top section. Every step
    /// must exist and be a dictionary, or the lookup or cast throws.
    /// </summary>
    private static Dictionary<string, object> Server(GameHarness game, params string[] path)
    {
        Dictionary<string, object> node = game.Server.Store.Section(path[0]);
        for (int i = 1; i < path.Length; i++)
        {
            node = (Dictionary<string, object>)node[path[i]];
        }
        return node;
    }
}
