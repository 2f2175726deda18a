/*
 * Contract that returns a string from Track, given some original object.
 */
using UnityEngine;

public interface ITrackable
{
    string Track(object original);
}
