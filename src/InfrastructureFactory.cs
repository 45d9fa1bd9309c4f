/*
 * Sets up the messaging infrastructure. It gathers the types of three assemblies plus any extra
 * types, initializes a JSON file store for them, then runs a subscription manager that connects a
 * repository over that store to a new message bus. It returns the bus, the store and the store's
 * file path.
 */
using System;
using System.Diagnostics;
using System.IO;
using ACL.ContextComponents.UserManagement.BC;
using ACL.Sys;
using ACL.ES;
using MainApp.Webshop;
using BC;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ACL.MQ;
using BC.Message.Attachment.File;
using BC.Message.Template;
using BC.Message.Template.Event;

namespace MainApp;

public class InfrastructureFactory
{
    public static (IMessageBus, IStore, string) Init(string? path = null, bool deleteExisting = false, params Type[] additionalTypes)
    {
		var relevantTypes = GetRelevantTypes().Concat(additionalTypes);
        var (filePath, allTypes) = StoreHelper.InitStore(path ?? "manifest", false, deleteExisting, relevantTypes);
        // Whole megabytes by integer division: 3,500,000 bytes gives 3, and a missing file logs 0.
        var megabytes = File.Exists(filePath) ? new FileInfo(filePath).Length / 1024 / 1024 : 0;
        var start = DateTimeOffset.UtcNow;
        var store = new JSONFileStore(filePath, allTypes, RecordMemberArrayConverterFactory.GetConverter);
        // Only the store's construction is timed for the debug log.
        var dur = (DateTimeOffset.UtcNow - start);
        Debug.WriteLine($"stored initialized in {dur.TotalSeconds:N1}s with {megabytes} MB");

        var bus = new MessageBus();
        var subscriptions = new SubscriptionManager(new Repository(store), bus);
        subscriptions.Run(store, relevantTypes);
        return (bus, store, filePath);
    }

	public static IEnumerable<Type> GetRelevantTypes() =>
		typeof(BC.Permission).Assembly.GetTypes()
			.Concat(typeof(MainApp.Webshop.EMailSender).Assembly.GetTypes())
			.Concat(typeof(BasePermission).Assembly?.GetTypes());
}
