// Stand-in for the game's server (not the game's real server): see Server.cs.
using SharedTypes;

namespace GameServer
{
    /// <summary>
    /// The parts of the remote data that services also hand out one by one (the store layout, the
    /// offers, rate-us, the events, the Google quest and the Facebook rewards): each is the part of
    /// the remote data the server holds, under the part's own revision, unless the server holds one
    /// of its own already.
    /// </summary>
    public static class RemoteDataParts
    {
        public static void Register(Server server)
        {
            Document document;
            if (!server.State.Documents.TryGetValue("RemoteDataService/GetRemoteData", out document))
                return;
            RemoteData data = Spark.Deserialize<RemoteData>(document.Bytes);
            Set(server, "ItemMallService/GetStoreLayout", data.storeLayout);
            Set(server, "OffersService/GetOfferBundle", data.offersBundle);
            Set(server, "RateUsService/GetRateUs", data.offerRateUs);
            Set(server, "GameEventsService/GetGameEventsData", data.eventData);
            Set(server, "GoogleQuestsRewardsService/GetGoogleQuestsRewards", data.googleRewards);
            Set(server, "FBRewardsService/GetFBRewards", data.fbRewards);
        }

        static void Set(Server server, string name, IVersioned part)
        {
            if (part != null && !server.State.Documents.ContainsKey(name))
                server.SetDocument(name, part.Revision, Spark.Serialize<object>(part));
        }
    }
}
