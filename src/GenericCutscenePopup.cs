/*
 * Turns a cutscene entity's panel data into CutscenePanelComponent objects at runtime. It then
 * wires the inherited overlays and skip text to tap handlers and opens the popup. All building
 * happens in the static Open; the popup object itself only adds the WireTap helper.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A cutscene played from data: the cutscene entity's panels are built into the comic popup,
/// which then plays them (panels fade in image by image, captions one by one; a tap moves on).
/// </summary>
public class GenericCutscenePopup : CutscenePopup
{
    public static GenericCutscenePopup Open(string cutsceneId)
    {
        // A null id is looked up as an empty string. If there is no template or no
        // CutsceneComponent, it logs a warning and returns null without creating anything.
        GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(cutsceneId ?? string.Empty, true);
        if (template == null || template.GetComponent<CutsceneComponent>() == null)
        {
            GameLog.warn("No cutscene " + cutsceneId);
            return null;
        }
        List<Dictionary<string, List<string>>> panels = template.GetComponent<CutsceneComponent>().Panels;
        GenericCutscenePopup popup = ServiceLocator.ResourceCache.Create("CutscenePopup").GetComponent<GenericCutscenePopup>();
        popup.Panels = new CutscenePanelComponent[panels.Count];
        for (int i = 0; i < panels.Count; i++)
        {
            GameObject panel = new GameObject("Panel" + i);
            panel.transform.parent = popup.transform;
            CutscenePanelComponent component = panel.AddComponent<CutscenePanelComponent>();
            // Each panel maps "Images" to sprite names and "Captions" to localization keys; a
            // missing list counts as empty.
            List<string> images = panels[i].GetOrDefault("Images") ?? new List<string>();
            List<string> captions = panels[i].GetOrDefault("Captions") ?? new List<string>();
            // A panel with two images and one caption becomes Panel0 holding Image0, Image1 and
            // Caption0. The sprites go into SubPanels and the text into TextMeshes.
            component.SubPanels = new tk2dSprite[images.Count];
            for (int j = 0; j < images.Count; j++)
            {
                GameObject image = new GameObject("Image" + j);
                image.transform.parent = panel.transform;
                component.SubPanels[j] = image.AddComponent<tk2dSprite>();
                component.SubPanels[j].SetSprite(images[j]);
            }
            component.TextMeshes = new tk2dTextMesh[captions.Count];
            for (int j = 0; j < captions.Count; j++)
            {
                GameObject caption = new GameObject("Caption" + j);
                caption.transform.parent = panel.transform;
                component.TextMeshes[j] = caption.AddComponent<tk2dTextMesh>();
                // Captions are keys, localized through HB.Loc with "Cutscenes" as the second
                // argument.
                component.TextMeshes[j].text = HB.Loc(captions[j], "Cutscenes");
            }
            popup.Panels[i] = component;
        }
        popup.WireTap(popup.AlphaOverlay.gameObject, "OnOverlayTap");
        popup.WireTap(popup.OutroOverlay.gameObject, "OnOverlayTap");
        popup.WireTap(popup.SkipText.gameObject, "onSkipClicked");
        popup.SkipText.text = HB.Loc("cutscene_skip", "Cutscenes");
        // The outro text key is the cutscene id plus "_outro".
        popup.OutroText.text = HB.Loc(cutsceneId + "_outro", "Cutscenes");
        ServiceLocator.Popups.OpenPopup(popup);
        ServiceLocator.Stats.Count("Cutscene.Start", cutsceneId);
        return popup;
    }

    private void WireTap(GameObject target, string messageName)
    {
        // An existing tk2dButton is reused, otherwise one is added. Either way, its message goes
        // to this popup.
        tk2dButton button = target.GetComponent<tk2dButton>() ?? target.AddComponent<tk2dButton>();
        button.targetObject = gameObject;
        button.messageName = messageName;
    }
}
