/*
 * Declares an empty internal class with no members.
 */
namespace assets.src.UI.Store
{
	internal class RequestEtherWindOffer
	{
	}
}
