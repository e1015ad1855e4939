using System;
using System.Collections.Generic;

/// <summary>
/// Глобальная шина событий с типизированными подписками.
/// Не использует строки — все события типизированы.
/// </summary>
public static class EventBus
{
    /// <summary>
    /// Handlers are keyed by the exact generic type T, so publishing a derived type does not reach
    /// handlers subscribed to a base type.
    /// </summary>
    private static readonly Dictionary<Type, List<object>> subscribers
        = new Dictionary<Type, List<object>>();

    /// <summary>Подписаться на событие типа T</summary>
    public static void Subscribe<T>(Action<T> handler)
    {
        var type = typeof(T);
        if (!subscribers.ContainsKey(type))
            subscribers[type] = new List<object>();
        // Duplicates are not rejected, so subscribing the same handler twice makes it run twice
        // per Publish.
        subscribers[type].Add(handler);
    }

    /// <summary>Отписаться от события. Вызывать в OnDisable/OnDestroy!</summary>
    public static void Unsubscribe<T>(Action<T> handler)
    {
        var type = typeof(T);
        if (!subscribers.ContainsKey(type)) return;
        // Remove drops only the first matching entry, so a handler added twice needs two
        // Unsubscribe calls.
        subscribers[type].Remove(handler);
    }

    /// <summary>Опубликовать событие</summary>
    public static void Publish<T>(T eventData)
    {
        var type = typeof(T);
        if (!subscribers.ContainsKey(type)) return;

        // Копия списка — защита от изменения коллекции во время итерации
        foreach (var sub in new List<object>(subscribers[type]))
        {
            // A throwing handler is logged and skipped, so the remaining subscribers still receive
            // the event.
            try
            {
                ((Action<T>)sub).Invoke(eventData);
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError($"[EventBus] Ошибка в обработчике {sub}: {ex}");
            }
        }
    }

    /// <summary>Очистить все подписки (вызывать при переходе между сценами)</summary>
    public static void Clear() => subscribers.Clear();

    /// <summary>Количество подписчиков на событие (для отладки)</summary>
    public static int SubscriberCount<T>()
    {
        var type = typeof(T);
        return subscribers.ContainsKey(type) ? subscribers[type].Count : 0;
    }
}
