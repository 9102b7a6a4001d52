/*
 * Static event hub through which gameplay code broadcasts run stats and race state without
 * components holding references to each other. Each Raise method invokes its matching event
 * through the null-conditional operator, so raising an event with no subscribers does nothing.
 * Because the events are static, subscribers must remove themselves, as GameManager does in
 * OnDestroy.
 */
using System;

public static class GameEvents
{
    public static event Action<int> OnGravitasChanged;
    public static event Action<float> OnSpeedChanged;
    public static event Action<float> OnEnergyChanged;
    public static event Action<int> OnChariotHPChanged;
    public static event Action<float> OnRunTimeChanged;
    public static event Action<bool> OnOffRoadStatusChanged;
    public static event Action<float> OnOffRoadTimerChanged;
    public static event Action<string> OnBoostMessage;
    public static event Action OnRaceEnded;

    /// <summary>
    /// Handlers run synchronously in subscription order; one that throws stops the rest and the
    /// exception reaches the caller of Raise.
    /// </summary>
    public static void RaiseGravitasChanged(int gravitas) => OnGravitasChanged?.Invoke(gravitas);
    public static void RaiseSpeedChanged(float speed) => OnSpeedChanged?.Invoke(speed);
    public static void RaiseEnergyChanged(float energy) => OnEnergyChanged?.Invoke(energy);
    public static void RaiseChariotHPChanged(int hp) => OnChariotHPChanged?.Invoke(hp);
    public static void RaiseRunTimeChanged(float time) => OnRunTimeChanged?.Invoke(time);
    public static void RaiseOffRoadStatusChanged(bool isOffRoad) => OnOffRoadStatusChanged?.Invoke(isOffRoad);
    public static void RaiseOffRoadTimerChanged(float remainingTime) => OnOffRoadTimerChanged?.Invoke(remainingTime);
    public static void RaiseBoostMessage(string message) => OnBoostMessage?.Invoke(message);
    public static void RaiseRaceEnded() => OnRaceEnded?.Invoke();
}
