/*
 * Singleton, created on first access, that forwards offer, validation, time and inactivity
 * requests to OffersServiceProxy.remoteInstance. RequestOffersData and ValidateOffersData drop the
 * response code, so their callers receive only the bundle or the bool. RequestTime and
 * GetInactivityTime pass the server callback through unchanged, so their callers see the code.
 */
using System;
using static SharedConsts;
using SharedTypes;

internal class OffersProcessor
{
    private static OffersProcessor m_instance;

    private OffersProcessor()
    {
    }

    public void RequestOffersData(Action<OfferBundle> onGetOffersData)
    {
        OffersServiceProxy.remoteInstance.GetOfferBundle(
            delegate(OfferBundle offerData, ServerResponseCodes resp)
            {
                onGetOffersData.Invoke(offerData);
            }
        );
    }

    public void ValidateOffersData(OfferBundle offerData, Action<bool> onValidateOfferData)
    {
        // A null bundle is answered false at once, without contacting the service.
        if (offerData != null)
        {
            OffersServiceProxy.remoteInstance.ValidateOffer(offerData.Revision,
                delegate(bool isActual, ServerResponseCodes resp)
                {
                    onValidateOfferData.Invoke(isActual);
                }
            );
        }
        else
        {
            onValidateOfferData.Invoke(false);
        }
    }

    public void RequestTime(Action<int, ServerResponseCodes> onGetServerTime)
    {
        OffersServiceProxy.remoteInstance.GetServerTime(onGetServerTime);
    }

    public void GetInactivityTime(Action<int, ServerResponseCodes> onGetInactivityTime)
    {
        // The inactivity query is made for GameCore.clientId.
        OffersServiceProxy.remoteInstance.GetInactivityTime(GameCore.clientId, onGetInactivityTime);
    }

    public static OffersProcessor Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new OffersProcessor();
            }
            return OffersProcessor.m_instance;
        }
    }
}
