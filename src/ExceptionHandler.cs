/*
 * Sends each exception logged while this component is alive to analytics with a running count,
 * registering the log callback in Awake and clearing it in OnDestroy.
 */
using UnityEngine;

public class ExceptionHandler : MonoBehaviour
{
    /// <summary>
    /// Per-instance total, so the count restarts with a new component.
    /// </summary>
    int m_ExceptionCount = 0;

    void Awake()
    {
        Application.RegisterLogCallback(new Application.LogCallback(HandleException));
    }

    void OnDestroy()
    {
        Application.RegisterLogCallback(null);
    }

    void HandleException(string condition, string stackTrace, LogType type)
    {
        if (type == LogType.Exception)
        {
            ++m_ExceptionCount;
            AnalyticsManager.Instance.SendEvent("exception", condition, stackTrace, type.ToString(), "Count: " + m_ExceptionCount);
        }
    }
}
