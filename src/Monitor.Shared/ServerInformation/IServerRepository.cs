namespace Monitor.Shared.ServerInformation;

/// <summary>Where servers are kept.</summary>
public interface IServerRepository
{
    /// <summary>Every server.</summary>
    Task<List<Server>> GetAsync();

    /// <summary>The server with that id.</summary>
    Task<Server> GetAsync(string serverId);

    /// <summary>The server with that machine name.</summary>
    Task<Server> GetByNameAsync(string machineName);

    /// <summary>Adds a server; an <see cref="InvalidOperationException"/> when it is refused as invalid.</summary>
    Task AddAsync(Server server);

    /// <summary>Updates a server; an <see cref="InvalidOperationException"/> when it is refused as invalid.</summary>
    Task UpdateAsync(Server server);

    /// <summary>Deletes the server with that id.</summary>
    Task DeleteAsync(string serverId);

    /// <summary>The servers in an environment; a blank id gives those in none.</summary>
    Task<List<Server>> GetByEnvironmentAsync(string environmentId);

    /// <summary>The servers in a server group; a blank id gives those in none.</summary>
    Task<List<Server>> GetByServerGroupAsync(string serverGroupId);
}
