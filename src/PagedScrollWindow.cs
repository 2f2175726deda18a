/*
 * Non-generic base type for paged scroll windows; it declares no members of its own.
 */
using UnityEngine;

public abstract class PagedScrollWindow : UIWindow
{
}
