// Stand-in for the native store review plug-in: there is no store review dialog here.
public static class HMNativeReviewRequest
{
	public static bool RequestReview()
	{
		return false;
	}
}
