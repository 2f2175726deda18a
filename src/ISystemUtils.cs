using System;

/// <summary>
/// Интерфейс для обращений к системным функциями телефона из мобильных или десктоп приложений.
/// </summary>
public interface ISystemUtils
{
    /// <param name="tag">Tag.</param>
    /// <param name="message">Message.</param>
    int CancelLocalNotifications(string tag, string message);

    /// <summary>
    /// Планировка локального уведомления.
    /// </summary>
    /// <param name="message">Сообщение.</param>
    /// <param name="fireTime">Время оповещения.</param>
    /// <param name="tag">Опознавательный тег уведомления.</param>
    void ScheduleLocalNotification(string message, DateTime fireTime, string tag);
}
