/*
 * Reads and writes project files as indented JSON through a store model, using Translator to
 * convert between that model and the application project. Loading opens the named file,
 * deserializes a ProjectStoreModel and replies to the command's sender with the project id, the
 * file name and the translated devices. Saving creates the target directory if needed, overwrites
 * the file and then runs the command's optional completion callback.
 */
using System.Text.Encodings.Web;
using System.Text.Json;
using ProjectTree.Application.Messages;
using ProjectTree.DAL.JsonConverters;
using ProjectTree.DAL.StoreModels;
using FunctionalProgramming;
using static FunctionalProgramming.ResultExtensions;
using static FunctionalProgramming.UsingExtensions;
using static FunctionalProgramming.OptionExtensions;
using static FunctionalProgramming.Prelude;
using AgentModel;

namespace ProjectTree.DAL;

internal class ProjectSerializer : BaseAgent
{
    /// <summary>
    /// Allowing every Unicode range writes non-ASCII characters as-is rather than as escape
    /// sequences; the two converters handle FList collections and device values.
    /// </summary>
    private readonly JsonSerializerOptions _options = new()
    {
        WriteIndented = true,
        Encoder = JavaScriptEncoder.Create(System.Text.Unicode.UnicodeRanges.All),
        Converters =
        {
            new FListJsonConverterFactory(),
            new DeviceConverter()
        }
    };

    public ProjectSerializer(AgentModel.Contract.IAgent<Exception> errorHandler, AgentModel.Contract.IAgent<AgentModel.Contract.LogMessage>? logAgent = null) : base(errorHandler, logAgent)
    {
        RegisterHandler<global::ProjectTree.Application.Messages.ProjectSerializer.Serialize>(Handle);
        RegisterHandler<global::ProjectTree.Application.Messages.ProjectSerializer.Deserialize>(Handle);
    }

    private Task Handle(global::ProjectTree.Application.Messages.ProjectSerializer.Deserialize c)
    {
        // FileMode.Open with shared read access makes a missing file throw instead of creating an
        // empty one.
        return Some(new FileStream(c.FileName, new FileStreamOptions
            { Options = FileOptions.Asynchronous, Access = FileAccess.Read, Share = FileShare.Read, Mode = FileMode.Open }))
            .Bind(stream => stream.UsingAsync(async file =>
                    await JsonSerializer.DeserializeAsync<ProjectStoreModel>(file, _options))
                .AsOption())
            .Tap(async project => await c.Sender.Send(new global::ProjectTree.Application.Messages.ProjectSerializer.DeserializeResult(
                c.Header,
                project.ProjectUniqueId ?? Guid.NewGuid(),
                c.FileName,
                project.Devices.Select(Translator.From))));
    }

    private Task Handle(global::ProjectTree.Application.Messages.ProjectSerializer.Serialize command)
    {
        // The directory part of the file name is created first so that opening the stream does not
        // fail on a missing folder; FileMode.Create truncates any existing file.
        return Some(command.Project.MetaData.FileName.GetFilePath())
            .If(path => !Directory.Exists(path), path => Directory.CreateDirectory(path))
            .Map(_ => new FileStream(command.Project.MetaData.FileName.Value, new FileStreamOptions
            { Options = FileOptions.Asynchronous, Access = FileAccess.Write, Mode = FileMode.Create }))
            .Tap(stream =>
                    stream.UsingAsync(file =>
                        JsonSerializer.SerializeAsync(file, Translator.To(command.Project), _options)))
                .Bind(_ => command.OnSerialized.AsOption())
                .Tap(func => func())
                .Ignore();
    }
}
