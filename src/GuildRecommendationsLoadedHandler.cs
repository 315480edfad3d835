/*
 * Callback signature that hands over a list of recommended guild summaries.
 */
using System.Collections.Generic;

public delegate void GuildRecommendationsLoadedHandler(List<GuildDigest> guilds);
