/*
 * Declares the terminal connection contract: register handlers for config updates and for tasks by
 * method name, connect, report task outcomes, and push config and attribute changes.
 */
using System;
using System.Threading.Tasks;
using Terminal.Sdk.Models;

namespace Terminal.Sdk.Interfaces
{
    /// <summary>
    /// Manage terminal connection
    /// </summary>
    public interface ITerminalService
    {
        void OnConfigUpdated<TConfig>(Action<TConfig> handler) where TConfig : class;
        void OnTaskCreated<TPayload>(string methodName, Action<TerminalTask<TPayload>> handler) where TPayload : class;

        /// <summary>
        /// Reports a task by id with a status and a typed result; filePath is optional and defaults
        /// to null.
        /// </summary>
        Task TaskCompleteAsync<TResult>(Guid taskId, TerminalTaskStatus terminalTaskStatus, TResult result,
            string filePath = null)
            where TResult : class;

        Task UpdateConfigAsync<TConfig>(TConfig config) where TConfig : class;
        Task UpdateAttributesAsync(UpdateAttributeBody[] attributes);
        UpdateAttributeBody[] GetAttributes();
        Task ConnectAsync();
        Task ConnectWithMqAsync();
    }
}
