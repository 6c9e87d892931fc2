/*
 * Reads and writes a project as indented JSON in answer to Deserialize and Serialize messages.
 * Loading opens the named file read-only, deserializes a ProjectStoreModel and sends a
 * DeserializeResult with translated devices to the message's sender. Saving creates the folder
 * when missing, writes the translated project and calls the command's success or failure callback.
 * In both paths an exception goes to the error handler before failure is reported.
 */
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using ProjectTree.Application.BoundaryObjects;
using ProjectTree.Application.Messages.ProjectSerializer;
using ProjectTree.DAL.JsonConverters;
using ProjectTree.DAL.StoreModels;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Unicode;

namespace ProjectTree.DAL;

internal class ProjectSerializer : BaseAgent
{
    private readonly IAgent<Exception> _errorHandler;
    /// <summary>
    /// One options instance serves both reading and writing, so these converters apply in both
    /// directions; the encoder allowing all Unicode ranges keeps non-ASCII text unescaped in the
    /// file.
    /// </summary>
    private readonly JsonSerializerOptions _options = new()
    {
        WriteIndented = true,
        Encoder = JavaScriptEncoder.Create(UnicodeRanges.All),
        Converters =
        {
            // Lists
            new FListJsonConverterFactory(),
            // Devices
            new DeviceConverter(),
            // Other
            new NormalizingStringConverter()
        }
    };

    public ProjectSerializer(IAgent<Exception> errorHandler, IAgent<LogMessage>? logAgent = null) : base(errorHandler, logAgent)
    {
        _errorHandler = errorHandler;
        
        RegisterHandler<Serialize>(Handle);
        RegisterHandler<Deserialize>(Handle);
    }

    /// <summary>
    /// A missing ProjectUniqueId gets a fresh Guid on each load, so the id differs until the
    /// project is saved. Both device lists come from the same Devices collection, split by as-casts
    /// to the two store types. A null or malformed version string becomes None because
    /// Version.TryParse returns false.
    /// </summary>
    private Task Handle(Deserialize c) =>
        Prelude.TryCatch(() =>
            Prelude.Some(new FileStream(c.FileName,
                    new FileStreamOptions { Options = FileOptions.Asynchronous, Access = FileAccess.Read, Share = FileShare.Read, Mode = FileMode.Open }))
                .Bind(stream => stream.UsingAsync(async file => await JsonSerializer.DeserializeAsync<ProjectStoreModel>(file, _options)).AsOption())
                .Tap(project => c.Sender.Send(
                    new DeserializeResult(project.ProjectUniqueId ?? Guid.NewGuid(),
                        c.FileName,
                        project.Devices.Choose(device => device.Some().Map(d => d as DeviceStoreModel).Map(Translator.From)),
                        project.Devices.Choose(device => device.Some().Map(d => d as ConfiguratorDeviceStoreModel).Map(Translator.From)),
                        project.Authors ?? string.Empty,
                        Version.TryParse(project.LastEditedWithIdeVersion, out var ideVersion) ? Prelude.Some(ideVersion) : Prelude.None,
                        Version.TryParse(project.CreatedWithIdeVersion, out var createdVersion) ? Prelude.Some(createdVersion) : Prelude.None))))
            .OnFailure(exception => _errorHandler.Send(exception)
                .Then(() => c.Sender.Send(new ProjectDeserializationFailed())));


    /// <summary>
    /// The folder check comes first because FileStream does not create missing directories;
    /// FileMode.Create then truncates any existing file, so the save replaces its previous content
    /// entirely.
    /// </summary>
    private Task Handle(Serialize command) =>
        Prelude.TryCatch(() => Prelude.Some(command.Project.MetaData.FileName.GetFilePath())
                .If(path => !Directory.Exists(path), path => Directory.CreateDirectory(path))
                .Map(_ => new FileStream(command.Project.MetaData.FileName.Value,
                    new FileStreamOptions { Options = FileOptions.Asynchronous, Access = FileAccess.Write, Mode = FileMode.Create }))
                .Tap(stream => stream.UsingAsync(file => JsonSerializer.SerializeAsync(file, Translator.To(command.Project), _options)))
                .Ignore())
            .OnFailure(ex => _errorHandler.Send(ex))
            .Match(_ => command.OnSuccess(Unit.Default),
                _ => command.OnFailure());
}
