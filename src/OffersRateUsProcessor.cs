/*
 * Lazily created singleton that forwards rate-us requests to the remote rate-us service and adapts
 * its callbacks for callers.
 */
using UnityEngine;
using System;
using SharedTypes;
using static SharedConsts;


class OffersRateUsProcessor
{
    private static OffersRateUsProcessor m_instance;


    private OffersRateUsProcessor()
    {

    }

    public static OffersRateUsProcessor Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new OffersRateUsProcessor();
            }
            return m_instance;
        }
    }

    /// <summary>
    /// Drops the server response code and hands only the offer data to the caller.
    /// </summary>
    public void RequestRateUsData(Action<OfferRateUs> onGetRateUsOffersData)
    {
        Action<OfferRateUs, ServerResponseCodes> onGetRateUsData = (offerData, resp) =>
        {
            onGetRateUsOffersData.Invoke(offerData);
        };
        RateUsServiceProxy.remoteInstance.GetRateUs(onGetRateUsData);
    }

    /// <summary>
    /// A null offer reports false at once without contacting the server. Otherwise its Revision is
    /// sent and the service's answer is passed on.
    /// </summary>
    public void ValidateRateUsData(OfferRateUs offerData, Action<bool> onValidateOfferData)
    {
        if (offerData != null)
        {
            Action<bool, ServerResponseCodes> onValidateData = (isActual, resp) =>
            {
                onValidateOfferData.Invoke(isActual);
            };
            RateUsServiceProxy.remoteInstance.ValidateRateUs(offerData.Revision, onValidateData);
        }
        else
        {
            onValidateOfferData.Invoke(false);
        }
    }

    /// <summary>
    /// Passes the caller's callback straight through, response code included.
    /// </summary>
    public void RequestTime(Action<int, ServerResponseCodes> onGetServerTime)
    {
        RateUsServiceProxy.remoteInstance.GetServerTime(onGetServerTime);
    }
}
