/*
 * Trackable goods that can be checked, unpacked and deep-copied, and that expose callbacks.
 */
using System;

public interface IGoods : ITrackable
{
    bool Check();

    void Unpack();

    Action OnUnpackComplete { get; set; }

    Action OnGet { get; set; }

    IGoods DeepCopy();

    bool autoCollected { get; set; }
}
