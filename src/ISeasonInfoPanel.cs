/*
 * Configure takes a season, and AnimateIn and AnimateOut return enumerators for coroutine-style
 * animation.
 */
using System.Collections;

public interface ISeasonInfoPanel
{
    void Configure(Season season);
    IEnumerator AnimateIn();
    IEnumerator AnimateOut();
}
