/*
 * Drives one popup in two modes, creating a guild or editing the player's current guild. OnShow
 * and OnEditShow each set up the shared confirm button, swapping the message it sends between
 * OnCreateClicked and OnEditConfirmClicked, so the handler that runs depends on which show method
 * ran last. Both modes share CurrentPolicy and CurrentHeraldChoice, which hold the selections sent
 * with either transaction. The banner bundle is loaded once, cached in BannerBundle, and reused
 * each time the current banner is redrawn. The transaction callbacks update
 * GameState.Player.Guild, close the waiting screen and return to the guild management view.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GuildCreationPopup : MonoBehaviour
{

    public GameObject ParentPopup;

    // INPUTS/CONTAINERS
    public GameObject GuildMOTDContainer;
    public GameObject GuildNameContainer;
    public GameObject GuildNameInputGO;
    public GameObject MOTDInputGO;
    public GameObject GuildDescInputGO;

    // POLICY CHECKMARKS
    public GameObject PolicyOpenCheckmarkGO;
    public GameObject PolicyApprovalCheckmarkGO;

    // BANNER SELECTION/DISPLAY
    public GameObject CurrentBannerGO;
    public GameObject BannerSelectSubPopup;

    // FOOTER BUTTONS
    public GameObject ConfirmButton;

    // BUTTON COMPONENTS
    public GameObject ConfirmButtonText;
    public GameObject ConfirmButtonIcon;

    // BANNERS
    public CompositeBundle BannerBundle;

    // STATE
    public string CurrentPolicy = "Open";
    /// <summary>
    /// Combined with HeraldPrefix to name the banner asset, e.g. "GuildBanner_" + "Bull1" gives
    /// "GuildBanner_Bull1".
    /// </summary>
    public string CurrentHeraldChoice = "Bull1";

    // GUILD BANNER DETAILS
    public string HeraldPrefix = "GuildBanner_";

    // EDIT GUILD NEW
    public GameObject EditCloseButton;
    private bool isEditMode;


    /// <summary>
    /// Bundle name used to load banners when BannerBundle has not been assigned yet.
    /// </summary>
    private string BANNER_BUNDLE = "Guilds-Banners";


    /// <summary>
    /// Resets the popup for creation each time it opens: a fresh random herald is picked, the name
    /// field replaces the MOTD field, the edit close button is hidden, and the confirm button shows
    /// the coin icon and cost.
    /// </summary>
    public void OnShow()
    {
        isEditMode = false;
        ServiceLocator.Stats.Count("Guild.Create.Open");

        // randomly choose a banner choice
        CurrentHeraldChoice = AssignRandomHeraldChoice();

        AdjustPolicyCheckmarkVisbility();
        SetupBannerIcon();
        gameObject.SetActive(true);

        BannerSelectSubPopup.SetActive(false);
        GuildMOTDContainer.SetActive(false);
        GuildNameContainer.SetActive(true);

        // new edit guild
        EditCloseButton.SetActive(false);
        ConfirmButtonIcon.SetActive(true);
        ConfirmButton.GetComponent<tk2dButton>().messageName = "OnCreateClicked";
        double cost = ServiceLocator.GameTuningManager.GuildCost;
        // "N0" adds group separators and no decimals, so a cost of 25000 shows as 25,000 in the
        // current culture.
        ConfirmButtonText.GetComponent<tk2dTextMesh>().text = cost.ToString("N0");
        ConfirmButtonText.GetComponent<tk2dTextMesh>().Commit();
    }

    /// <summary>
    /// Returns one of 28 herald names picked by RandomElement; DisplayBannerFromBundle looks each
    /// one up as HeraldPrefix plus the name.
    /// </summary>
    public string AssignRandomHeraldChoice()
    {
        List<string> choices = new List<string>() { 
            "Bull1","Bull2",
            "Cat1","Cat2",
            "Dragon1","Dragon2",
            "Elk1","Elk2",
            "Hydra1","Hydra2",
            "Octopus1","Octopus2",
            "Owl1","Owl2",
            "Rooster1","Rooster2",
            "Skull1","Skull2",
            "Spartan1","Spartan2",
            "Sun1","Sun2",
            "Tree1","Tree2",
            "Unicorn1","Unicorn2",
            "Wolf1","Wolf2"
        };
                
        return choices.RandomElement();
    }


    /// <summary>
    /// Configures the same popup for editing: the MOTD field replaces the name field, the close
    /// button appears, and the confirm button loses its cost icon and becomes a save button.
    /// </summary>
    public void OnEditShow()
    {
        // new edit guild
        isEditMode = true;
        ServiceLocator.Stats.Count("Guild.Edit.Open");

        gameObject.SetActive(true);

        BannerSelectSubPopup.SetActive(false);

        GuildMOTDContainer.SetActive(true);
        GuildNameContainer.SetActive(false);

        // new edit guild
        EditCloseButton.SetActive(true);
        ConfirmButtonIcon.SetActive(false);
        ConfirmButton.GetComponent<tk2dButton>().messageName = "OnEditConfirmClicked";
        ConfirmButtonText.GetComponent<tk2dTextMesh>().text = HB.Loc("button_save_changes");
        ConfirmButtonText.GetComponent<tk2dTextMesh>().Commit();
        // With the icon hidden, the label moves to local x = 0 and keeps its y and z.
        ConfirmButtonText.transform.localPosition = new Vector3(0, ConfirmButtonText.transform.localPosition.y, ConfirmButtonText.transform.localPosition.z);

        // Runs after the view is configured so the inputs and banner show the guild's current
        // values.
        SetupEditDetails();
    }

    /// <summary>
    /// Copies the guild's policy, MOTD, description and herald into the popup state and inputs, so
    /// saving with no changes resends the existing values.
    /// </summary>
    public void SetupEditDetails()
    {
        // SET DEFAULTS
        CurrentPolicy = GameState.Player.Guild.Policy;
        AdjustPolicyCheckmarkVisbility();
        string PlayerGuildMOTD = GameState.Player.Guild.GuildMOTD;
        string PlayerGuildDesc = GameState.Player.Guild.Description;

        // Setup guild details fields
        GuildDescInputGO.GetComponent<tk2dUITextInput>().Text = PlayerGuildDesc;
        // The label mesh is committed and its object activated so the prefilled text is shown in
        // the input.
        GuildDescInputGO.GetComponent<tk2dUITextInput>().inputLabel.GetComponent<tk2dTextMesh>().Commit();
        GuildDescInputGO.GetComponent<tk2dUITextInput>().inputLabel.gameObject.SetActive(true);

        MOTDInputGO.GetComponent<tk2dUITextInput>().Text = PlayerGuildMOTD;
        MOTDInputGO.GetComponent<tk2dUITextInput>().inputLabel.GetComponent<tk2dTextMesh>().Commit();
        MOTDInputGO.GetComponent<tk2dUITextInput>().inputLabel.gameObject.SetActive(true);

        // SET BANNER TO CLAN/GUILD
        CurrentHeraldChoice = GameState.Player.Guild.Herald;
        SetupBannerIcon();
    }

    /// <summary>
    /// Removes any drawn banner, then redraws CurrentHeraldChoice. The first call loads the bundle
    /// with DisplayBannerFromBundle as its callback; later calls pass the cached bundle to it
    /// directly.
    /// </summary>
    public void SetupBannerIcon()
    {
        ClearBanner();

        if (BannerBundle == null)
        {
            CompositeBundle crest = new CompositeBundle();
            crest.bundleName = BANNER_BUNDLE;
            crest.Load(DisplayBannerFromBundle);
        }
        else
        {
            DisplayBannerFromBundle(BannerBundle);
        }
    }

    /// <summary>
    /// this != null uses Unity's overloaded equality, which is false once the component is
    /// destroyed; if the popup is gone when the bundle arrives, the bundle is ejected instead of
    /// being kept.
    /// </summary>
    public void DisplayBannerFromBundle(CompositeBundle bundle)
    {
        if (this != null)
        {
            // The first bundle received is cached and handed to the banner select sub-popup, which
            // builds its display from it once.
            if (BannerBundle == null)
            {
                BannerBundle = bundle;
                BannerSelectSubPopup.GetComponent<SelectBannerSubPopup>().BannersBundle = bundle;
                BannerSelectSubPopup.GetComponent<SelectBannerSubPopup>().SetupDisplay();
            }

            // BANNER ENTRY COMMON SETUP
            string AssetPath = HeraldPrefix + CurrentHeraldChoice;
            // e.g. prefix "GuildBanner_" and choice "Wolf2" create "GuildBanner_Wolf2".
            GameObject banner = bundle.CreateObject(AssetPath);

            // position

            banner.transform.parent = CurrentBannerGO.transform;
            banner.transform.localPosition = new Vector3(0, 0, 1);
            // The banner takes the container's layer so it is rendered under the same layer
            // settings as the popup.
            banner.layer = CurrentBannerGO.layer;
        }
        else
        {
            bundle.Eject();
        }
    }

    /// <summary>
    /// Destroys every child of CurrentBannerGO; Unity's Destroy takes effect at the end of the
    /// frame, so the children being iterated are not removed mid-loop.
    /// </summary>
    public void ClearBanner()
    {
        foreach (Transform trans in CurrentBannerGO.transform)
        {
            Destroy(trans.gameObject);
        }
    }

    // ON CLICKS

    public void OnBannerClicked()
    {
        BannerSelectSubPopup.SetActive(true);
    }


    /// <summary>
    /// Logs the message as a warning and shows it to the player in an alert titled Error.
    /// </summary>
    public void HandleError(string error)
    {
        GameLog.warn("GuildCreate Error: " + error);
        MainGame.Alert("Error", error);
    }

    // Policy Options
    public void OnApprovalOptionSelected()
    {
        CurrentPolicy = "Approval";
        AdjustPolicyCheckmarkVisbility();
    }

    public void OnOpenOptionSelected()
    {
        CurrentPolicy = "Open";
        AdjustPolicyCheckmarkVisbility();
    }

    /// <summary>
    /// One checkmark is on for "Open" or "Approval"; any other policy string turns both off.
    /// </summary>
    public void AdjustPolicyCheckmarkVisbility()
    {
        PolicyOpenCheckmarkGO.SetActive(CurrentPolicy == "Open");
        PolicyApprovalCheckmarkGO.SetActive(CurrentPolicy == "Approval");
    }

    /// <summary>
    /// Validates the description and sends the request. OnGuildEditReturned applies a saved edit to
    /// local guild state, and broadcasts MOTD and herald changes only when they differ from the old
    /// values.
    /// </summary>
    public void OnEditConfirmClicked()
    {
        // The MOTD is trimmed and sent as typed; only the description is screened for swear words
        // below.
        string motd = MOTDInputGO.GetComponent<tk2dUITextInput>().Text.Trim();
        string desc = GuildDescInputGO.GetComponent<tk2dUITextInput>().Text.Trim();

        if (desc.ContainsSwearWord())
        {
            HandleError("We think your guild description may have contained an inappropriate word, please edit your description.");
            return;
        }

        // The waiting screen stays open until OnGuildEditReturned closes it.
        WaitingScreen.OpenScreen(HB.Loc("guildmemberentry_loading"));
        // Policy and herald are the popup's current selections, not re-read from the guild.
        new EditGuildTransaction(motd, CurrentHeraldChoice, desc, CurrentPolicy) { SuccessCallback = OnGuildEditReturned }.queue();
    }

    public void OnGuildEditReturned(BaseTransaction transaction)
    {
        // Only a saved edit reaches the local guild state and the members.
        if (transaction.Successful)
        {
            // Values are read back from transaction.Args under the keys motd, herald, description
            // and policy rather than from the inputs.
            string motd = transaction.Args["motd"] as string;
            string herald = transaction.Args["herald"] as string;

            // remember to broadcast guild MOTD and Herald changes to members, as they are not included in the edit guild request

            // MOTD
            string oldMOTD = GameState.Player.Guild.GuildMOTD;
            // The old MOTD is captured before being overwritten so the comparison can decide on a
            // broadcast; an unchanged MOTD skips BroadcastMOTDUpdate.
            GameState.Player.Guild.GuildMOTD = motd;

            if (oldMOTD != motd)
            {
                GameState.Player.Guild.BroadcastMOTDUpdate(motd);
            }

            // DESC
            GameState.Player.Guild.Description = transaction.Args["description"] as string;

            // POLICY
            GameState.Player.Guild.Policy = transaction.Args["policy"] as string;

            // HERALD
            string oldHerald = GameState.Player.Guild.Herald;
            GameState.Player.Guild.Herald = herald;

            if (oldHerald != herald)
            {
                GameState.Player.Guild.BroadcastHeraldUpdate(herald);
            }
        }

        // This broadcast runs whatever the result, before the result is shown below.
        GameState.Player.Guild.BroadcastUpdate();

        // The reaction to the result waits until the waiting screen has finished closing.
        WaitingScreen.CloseScreen(() =>
        {
            // The cast assumes the transaction passed in is an EditGuildTransaction.
            EditGuildTransaction editGuildTransaction = transaction as EditGuildTransaction;

            if (editGuildTransaction.Successful)
            {
                ServiceLocator.SoundManager.PlayClip("title_up_stinger");
                GuildManagementPopup.Open(GameState.Player.Guild, null, null, false, false);

                // On success the parent GuildEditPopup is closed with Close, after the management
                // view has been opened.
                ParentPopup.GetComponent<GuildEditPopup>().Close();

                RefreshTownBannerUI();
            }
            else if (editGuildTransaction.ErrorMessage.Equals("NotAllowed"))
            {
                // A NotAllowed error shows a fixed message, then leaves the edit view the same way
                // the close button does.
                HandleError("You do not have edit privileges.");
                OnEditCloseClicked();
            }
            else
            {
                HandleError(editGuildTransaction.ErrorMessage);
            }
        });
    }

    /// <summary>
    /// Reopens the guild management view for the player's guild, then closes the edit popup through
    /// its own close handler.
    /// </summary>
    public void OnEditCloseClicked()
    {
        GuildManagementPopup.Open(GameState.Player.Guild, null, null, false, false);
        ParentPopup.GetComponent<GuildEditPopup>().OnCloseClicked();
    }

    /// <summary>
    /// Checks run in order: name length, name swear words, coin balance, then description swear
    /// words; the first failure stops and no request is sent.
    /// </summary>
    public void OnCreateClicked()
    {
        string name = GuildNameInputGO.GetComponent<tk2dUITextInput>().Text.Trim();
        // Length is counted after trimming, so "  Abc " (3 characters) fails and "Abcd" passes.
        if (name.Length < 4)
        {
            HandleError("Please enter a guild name with atleast 4 characters");
            return;
        }
        if (name.ContainsSwearWord())
        {
            HandleError("We think your guild name may have contained an inappropriate word, please try another name.");
            return;
        }

        // Coin shortfall, e.g. cost 500 with 320 coins gives 180, which opens the out-of-resource
        // popup for 180 coins; zero or less means the player can pay.
        double required = ServiceLocator.GameTuningManager.GuildCost - GameState.Player.GetResourceValue("e_resource_coin");

        if (required > 0)
        {
            OutOfResourcePopupBehavior popupBehavior = OutOfResourcePopupBehavior.Open(
                "e_resource_coin",
                Convert.ToInt32(required),
                string.Empty);

            // This object and OnCoinsPurchased are set as the target for a successful purchase;
            // OnCoinsPurchased reruns OnCreateClicked and every check from the start.
            popupBehavior.OnCloseTarget = gameObject;
            popupBehavior.OnClosePurchaseSuccessfulMessageName = "OnCoinsPurchased";

            return;
        }
        
        string desc = GuildDescInputGO.GetComponent<tk2dUITextInput>().Text.Trim();
        if (desc.ContainsSwearWord())
        {
            HandleError("We think your guild description may have contained an inappropriate word, please edit your description.");
            return;
        }

        WaitingScreen.OpenScreen(HB.Loc("server_searching_body", "General"));
        // Coins are not taken here; OnGuildCreationReturned subtracts the cost after a successful
        // result.
        new CreateGuildTransaction(name, CurrentHeraldChoice, desc, CurrentPolicy) { SuccessCallback = OnGuildCreationReturned }.queue();
    }

    public void OnCoinsPurchased()
    {
        OnCreateClicked();
    }

    /// <summary>
    /// On success the cost is subtracted locally, the new guild is stored on the player, its chat
    /// channel is joined, the edit popup closes and the new guild's management view opens.
    /// </summary>
    public void OnGuildCreationReturned(BaseTransaction transaction)
    {
        WaitingScreen.CloseScreen(() =>
            {
                CreateGuildTransaction createGuildTransaction = transaction as CreateGuildTransaction;

                if (createGuildTransaction.Successful)
                {
                    double cost = ServiceLocator.GameTuningManager.GuildCost;
                    // GuildCost is read again when the reply is handled; e.g. a cost of 500 grants
                    // -500 coins.
                    GameState.Player.GrantResource("e_resource_coin", -1 * cost);
                    ServiceLocator.Stats.Count("Guild.Create.Success");

                    GameState.Player.Guild = createGuildTransaction.NewGuild;
                    ServiceLocator.Chat.JoinGuildChat(createGuildTransaction.NewGuild.RealTimeChannel);
                    ParentPopup.GetComponent<GuildEditPopup>().OnCloseClicked();
                    GuildManagementPopup.OpenGuildAfterNewlyCreated(createGuildTransaction.NewGuild);
                    RefreshTownBannerUI();
                }
                else
                {
                    HandleError(createGuildTransaction.ErrorMessage);
                }
            });
    }

    // invalidate existing guild shield icon from town scene
    protected void RefreshTownBannerUI()
    {
        // Does nothing unless the active scene is a TownScene.
        BaseScene activeScene = ServiceLocator.SceneManager.getActiveScene();

        if (activeScene is TownScene)
        {
            ((TownScene)activeScene).TownElements.GetComponent<TownElementsBehavior>().SetupGuildBannerIcon();
        }
    }
}
