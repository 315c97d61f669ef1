namespace Monitor.Shared.Notifications;

/// <summary>Where notification setups are kept, one for each scope.</summary>
public interface INotificationSetupRepository
{
    /// <summary>Every setup.</summary>
    Task<List<NotificationSetup>> ListAsync();

    /// <summary>The setup of exactly that scope, or <see langword="null"/>.</summary>
    Task<NotificationSetup?> GetAsync(string applicationName, string systemName, string processName);

    /// <summary>The most specific setup that covers that scope, or <see langword="null"/>.</summary>
    Task<NotificationSetup?> ResolveAsync(string applicationName, string systemName, string processName);

    /// <summary>Adds a setup; an <see cref="InvalidOperationException"/> when its scope has one.</summary>
    Task<NotificationSetup> AddAsync(NotificationSetup setup);

    /// <summary>Updates the setup of its scope, or gives <see langword="null"/> when there is none.</summary>
    Task<NotificationSetup?> UpdateAsync(NotificationSetup setup);

    /// <summary>Deletes the setup of that scope.</summary>
    Task DeleteAsync(string applicationName, string systemName, string processName);
}
