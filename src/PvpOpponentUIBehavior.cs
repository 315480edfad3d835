/*
 * Lays out an opponent name plate for the left or right side of a PvP screen. Layout stores the
 * banner id and picks one of four layouts, by side and by whether an id was given. Only the guild
 * case loads the "Guilds-Banners" bundle, and its callback builds "GuildBanner_" plus the id under
 * the anchor. With a guild, the container is drawn at double pixel height, lowered by 9, and the
 * texts sit at x ±10. Without one, it has single height, the banner text is hidden and the texts
 * sit at ±60.
 */
using UnityEngine;

public class PvpOpponentUIBehavior : MonoBehaviour
{
	public UnityEngine.GameObject OpponentNameTextMesh;
	public UnityEngine.GameObject GuildBannerAnchorGO;
	public UnityEngine.GameObject GuildBannerTextGO;
	public UnityEngine.GameObject ContainerGO;
	public bool isLeft = false;

	/// <summary>
	/// Set by Layout before the bundle load starts, and read when the load callback builds the
	/// banner.
	/// </summary>
	protected string GuildBannerId;

	public void Layout(string guildBanner)
	{
		GuildBannerId = guildBanner;	

		if (guildBanner != null)
		{
			if(isLeft)
			{
				DoLeftGuildLayout();
			}
			else
			{
				DoRightGuildLayout();
			}
			LoadGuildBanner();	
		}
		else
		{
			if(isLeft)
			{
				DoLeftNoGuildLayout();
			}
			else
			{
				DoRightNoGuildLayout();
			}
		}
	}

	public void LoadGuildBanner()
	{
		CompositeBundle bannerBundle = new CompositeBundle() { bundleName = "Guilds-Banners" };
		bannerBundle.Load(onBannerBundleLoaded);
	}

	public void onBannerBundleLoaded(CompositeBundle bundle)
	{
		// Unity's overloaded comparison makes this false once the component is destroyed. The
		// bundle is then ejected instead of building a banner under a missing anchor.
		if(this != null)
		{
			string templateId = "GuildBanner_" + GuildBannerId;
		
			var banner = bundle.CreateObject(templateId);
			banner.transform.parent = GuildBannerAnchorGO.transform;
			banner.transform.localPosition = new Vector3(0,0,1);
			banner.layer = GuildBannerAnchorGO.layer;
			// The banner is shrunk to a quarter size to fit beside the name, with its layer copied
			// from the anchor so it draws with it.
			banner.transform.localScale = new Vector3(0.25f, 0.25f, 1);
		}
		else
		{
			bundle.Eject();
		}
	}

	public void DoLeftGuildLayout()
	{
		ContainerGO.GetComponent<tk2dSprite>().pixelPerfectScaleY = 2;
		ContainerGO.GetComponent<tk2dSprite>().MakePixelPerfect();
		ContainerGO.transform.setLocalY(-9);
		GuildBannerTextGO.transform.setLocalX(-10);
		GuildBannerTextGO.SetActive(true);
		OpponentNameTextMesh.transform.setLocalX(-10);
	}

	public void DoLeftNoGuildLayout()
	{
		ContainerGO.GetComponent<tk2dSprite>().pixelPerfectScaleY = 1;
		ContainerGO.GetComponent<tk2dSprite>().MakePixelPerfect();
		ContainerGO.transform.setLocalY(0);
		GuildBannerTextGO.SetActive(false);
		GuildBannerTextGO.transform.setLocalX(-60);
		OpponentNameTextMesh.transform.setLocalX(-60);
	}

	public void DoRightGuildLayout()
	{
		ContainerGO.GetComponent<tk2dSprite>().pixelPerfectScaleY = 2;
		ContainerGO.GetComponent<tk2dSprite>().MakePixelPerfect();
		ContainerGO.transform.setLocalY(-9);
		GuildBannerTextGO.SetActive(true);
		GuildBannerTextGO.transform.setLocalX(10);

		OpponentNameTextMesh.transform.setLocalX(10);
	}

	public void DoRightNoGuildLayout()
	{
		ContainerGO.GetComponent<tk2dSprite>().pixelPerfectScaleY = 1;
		ContainerGO.GetComponent<tk2dSprite>().MakePixelPerfect();
		ContainerGO.transform.setLocalY(0);
		GuildBannerTextGO.SetActive(false);
		GuildBannerTextGO.transform.setLocalX(60);
		OpponentNameTextMesh.transform.setLocalX(60);
	}
}
