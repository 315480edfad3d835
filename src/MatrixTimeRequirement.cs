using UnityEngine;

[System.Serializable]
public class MatrixTimeRequirement : Requirement {

	/// <summary>
	/// Seconds until the offer ends. With end 90000 ms and now 30000 ms this gives 60. Without
	/// "lto" in the id, end stays 0 and the result is negative.
	/// </summary>
	public static double Delta(Requirement req) {
		double start = 0;
		double end = 0;
		GameObject entity = ServiceLocator.EntityTemplates.getEntityTemplateByName( req.EntityTemplateId, false );
        if (req.EntityTemplateId.Contains("lto"))
        {
            LimitedTimeOfferComponent ltoc = entity.GetComponent<LimitedTimeOfferComponent>();
            start = ltoc.starttime;
            end = ltoc.endtime;
        }

        double now = ServiceLocator.time.gameTime;

		return ((end-now)/Util.MILLISECONDS_PER_SECOND); //Convert to seconds to match the time required (game time is in milliseconds)
    }

	public static bool Check(Requirement req) {
		double start = 0;
		double end = 0;
		GameObject entity = ServiceLocator.EntityTemplates.getEntityTemplateByName( req.EntityTemplateId, false );
        if (req.EntityTemplateId.Contains("lto"))
        {
            LimitedTimeOfferComponent ltoc = entity.GetComponent<LimitedTimeOfferComponent>();
            start = ltoc.starttime;
            end = ltoc.endtime;
        }

        // Ids without "lto" leave both at zero, so they always pass.
        bool elapsed = (start == 0 && end == 0); // If they're both at zero, you've already done it.  That counts as passed.

        double now = ServiceLocator.time.gameTime;

		// Both window bounds are inclusive.
		if ( now >= start && now <= end ) {
			elapsed = true;
		}

		return elapsed;
    }
}
