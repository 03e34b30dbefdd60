/*
 * Rebuilds a patch graph from its serialized DTO form. LoadPatch is the entry point: it renames
 * outdated names in node and sub-patch records, then suspends the patch. It creates each node
 * through LoadNode, which resolves metadata and closed generic types, constructs the node,
 * restores state files from "/state/", applies parameters and pin values, then applies
 * post-property state. It loads each sub-patch recursively from its own "/<id>.flp" file, then
 * wires the links and resumes the patch. Most failures are logged and turned into invalid nodes or
 * links rather than aborting the load. ResetIds separately yields a copy of a DTO with fresh node
 * ids and remapped references.
 */
using SeldaVik.API;
using SeldaVik.Core.Application;
using SeldaVik.Core.Logging;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Serialization;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Zio;

namespace SeldaVik.Core.Serialization.Graph
{
    public static class PatchLoader
    {
        /// <summary>
        /// Applies saved parameter values, then saved pin user values, to a node that is already
        /// constructed. Every entry has its own try, so one bad value is logged and the rest still
        /// apply. dto.Params must be non-null, while dto.Pins may be null.
        /// </summary>
        public static void LoadParameters(this NodeDTO dto, ILogger logger, Node n)
        {
            var stringParameterConverter = new StringParameterConverter();
            foreach (var p in dto.Params)
            {
                try
                {
                    n.NodeContainer.SetParameter(p.Name, p.Value);
                    // Exposing needs the parameter object, which is looked up only after its value
                    // was set; a name that cannot be found is simply not exposed.
                    if (p.IsExposed)
                    {
                        var np = n.FindParameter(p.Name);
                        if (np != null)
                        {
                            n.ParentPatch.ExposeParameter(n, np);
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Log(NotificationSeverity.Error, "Failed to set parameter : " + dto.SystemName + " : " + dto.Name + "-" + dto.Category);
                    logger.Log(NotificationSeverity.Error, "Parameter : " + p.Name);
                    logger.Log(NotificationSeverity.Error, ex.Message);
                }
            }
            if (dto.Pins != null)
            {
                foreach (var pinValue in dto.Pins)
                {
                    try
                    {
                        var pin = n.FindPin(pinValue.Name);
                        if (pin != null)
                        {
                            // A pin whose instance is not a data sink leaves dataSink null, so the
                            // next line fails and the catch below logs it.
                            var dataSink = pin.RawInstance as IDataSinkPinInstance;
                            // Pin values are stored as strings and are converted here to the pin's
                            // own data type before being set as the user value.
                            var value = stringParameterConverter.Deserialize(dataSink.DataType, pinValue.Value);
                            dataSink.SetUserValue(value);
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Log(NotificationSeverity.Error, "Failed to set pin value : " + dto.SystemName + " : " + dto.Name + "-" + dto.Category);
                        logger.Log(NotificationSeverity.Error, "Pin : " + pinValue.Name);
                        logger.Log(NotificationSeverity.Error, ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Restores a link converter's settings by matching each converter parameter by name
        /// against the saved link params. When names repeat, the first saved entry wins. Parameters
        /// with no saved entry keep their current value. link.Params must be non-null, and
        /// LoadLinks checks this before calling.
        /// </summary>
        public static void LoadLinkConverterParameters(this LinkDTO link, Project project, IConfigurableTypeConverter typeConverter)
        {
            foreach (var parameter in typeConverter.Parameters)
            {
                var np = (INodeParameter)parameter;
                var match = link.Params.Where(ptest => ptest.Name == np.Name).FirstOrDefault();
                if (match != null)
                {
                    try
                    {
                        // A value that cannot be parsed is logged without the parameter name, and
                        // the remaining parameters are still processed.
                        np.SetValueAsString(match.Value);
                    }
                    catch
                    {
                        project.Context.LogConsole.Log(NotificationSeverity.Error, "Could not set link value");
                    }
                }
            } 
        }

        /// <summary>
        /// Rebuilds node groups by resolving each saved id in this patch only. Ids that do not
        /// resolve are dropped. For example, a group of three ids where two are missing leaves a
        /// single node, which is below the two-node minimum, so no group is added. A null Groups
        /// array adds nothing.
        /// </summary>
        public static void LoadNodeGroups(this PatchDTO dto, AbstractPatch patch)
        {
            if (dto.Groups != null)
            {
                foreach (var group in dto.Groups)
                {
                    var nodes = new List<INode>();
                    foreach (var nodeId in group.NodeIds)
                    {
                        var node = patch.FindNode(nodeId);
                        if (node != null)
                        {
                            nodes.Add(node);
                        }
                    }
                    
                    if (nodes.Count > 1)
                    {
                        patch.Groups.Add(new NodeGroup(nodes));
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites node DTOs in place so that old system names, pin names and closed type names
        /// match the current ones. A null renamer leaves everything unchanged.
        /// </summary>
        public static void ApplyVersionRenamer(this IEnumerable<NodeDTO> nodes, IVersionRenamer versionRenamer)
        {
            if (versionRenamer == null)
            {
                return;
            }

            foreach (var nodeDTO in nodes)
            {
                // The system name is renamed first, so the pin lookups below are keyed by the new
                // system name rather than the stored one.
                nodeDTO.SystemName = versionRenamer.GetSystemName(nodeDTO.SystemName);
                foreach (var property in nodeDTO.Params)
                {
                    property.Name = versionRenamer.GetPinName(nodeDTO.SystemName, property.Name);
                }
                if (nodeDTO.Pins != null)
                {
                    foreach (var property in nodeDTO.Pins)
                    {
                        property.Name = versionRenamer.GetPinName(nodeDTO.SystemName, property.Name);
                    }
                }

                if (nodeDTO.ClosedTypes != null)
                {
                    for (int i = 0; i < nodeDTO.ClosedTypes.Length; i++)
                    {
                        nodeDTO.ClosedTypes[i] = versionRenamer.GetClosedType(nodeDTO.ClosedTypes[i]);
                    }           
                }
            }
        }

        /// <summary>
        /// Restores saved node state from "/state/&lt;id&gt;" files. A node instance may implement
        /// several content interfaces, and each one present reads its own file: ".txt" text, ".bin"
        /// bytes or ".state" JSON. A missing file leaves that content untouched. Text and binary
        /// read errors propagate unchanged, while JSON errors are wrapped with the node's system
        /// name and id.
        /// </summary>
        public static void LoadContent(this INode node, IFileSystem fileSystem)
        {
            // Text Content
            if (node.NodeInstance is ITextSerializableContent)
            {
                var textContent = (ITextSerializableContent)node.NodeInstance;
                var fileName = "/state/" + node.Id + ".txt";

                if (fileSystem.FileExists(fileName))
                {
                    string content = fileSystem.ReadAllText(fileName);
                    textContent.TextContent = content;
                }
            }

            // Binary Content
            if (node.NodeInstance is IBinarySerializable)
            {
                var binaryContent = (IBinarySerializable)node.NodeInstance;
                var fileName = "/state/" + node.Id + ".bin";

                if (fileSystem.FileExists(fileName))
                {
                    binaryContent.LoadBinaryData(fileSystem.ReadAllBytes(fileName));
                }
            }

            // JSON Content
            if (node.NodeInstance is ISerializableContent)
            {
                var jsonContent = (ISerializableContent)node.NodeInstance;
                var fileName = "/state/" + node.Id + ".state";

                // JSON state is applied here only when the instance does not ask for it after
                // properties; otherwise LoadPostPropertyContent reads the same ".state" file
                // later.
                if (jsonContent.ApplyPostProperties == false && fileSystem.FileExists(fileName))
                {
                    string json = fileSystem.ReadAllText(fileName);
                    try
                    {
                        object des = JsonConvert.DeserializeObject(json, jsonContent.SerializedContentType);
                        jsonContent.SerializedContentObject = des;
                    }
                    catch (Exception e)
                    {
                        throw new Exception(string.Format("Error loading node state {0} : {1}", node.Metadata.SystemName, node.Id.ToString()), e);
                    }
                }
            }
        }

        /// <summary>
        /// Counterpart of LoadContent for instances with ApplyPostProperties set. LoadNode calls it
        /// after LoadParameters, so this JSON state is applied on top of the parameter values.
        /// </summary>
        public static void LoadPostPropertyContent(this INode node, IFileSystem fileSystem)
        {
            if (node.NodeInstance is ISerializableContent)
            {
                var jsonContent = (ISerializableContent)node.NodeInstance;
                if (jsonContent.ApplyPostProperties == true)
                {
                    var fileName = "/state/" + node.Id + ".state";
                    if (fileSystem.FileExists(fileName))
                    {
                        string json = fileSystem.ReadAllText(fileName);
                        try
                        {
                            object des = JsonConvert.DeserializeObject(json, jsonContent.SerializedContentType);
                            jsonContent.SerializedContentObject = des;
                        }
                        catch (Exception e)
                        {
                            throw new Exception(string.Format("Error loading node state {0} : {1}", node.Metadata.SystemName, node.Id.ToString()), e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates one node from its DTO and adds it to parentpatch. It returns null when the
        /// system name is unknown, and it throws InvalidOperationException when a closed type
        /// cannot be resolved; LoadPatch turns both cases into an invalid node. Content loading
        /// errors are logged and do not stop the node from being returned.
        /// </summary>
        public static Node LoadNode(this NodeDTO dto, AbstractPatch parentpatch, Project project, IGlobalNodeLister nodeLister, IFileSystem fs, bool applyParameters, string mergedAssemblyName)
        {
            // The node object is built before the metadata lookup and is never added to the patch
            // when the lookup fails.
            var node = new Node(new NodeCreationArgs(dto.Name, dto.X, dto.Y, dto.Id));
            INodeMetadata metaData;
            if (!nodeLister.TryFindBySystemName(dto.SystemName, out metaData))
            {
                project.Context.LogConsole.Log(NotificationSeverity.Error, "Can't find Node: " + dto.SystemName);
                return null;
            }

            Type[] closedTypes;
            if (dto.ClosedTypes != null)
            {
                closedTypes = new Type[dto.ClosedTypes.Length];
                for (int i = 0; i < dto.ClosedTypes.Length; i++)
                {
                    string typeName = dto.ClosedTypes[i];
                    Type type = null;
                    // With a merged assembly name, non-mscorlib types are redirected to that
                    // assembly. E.g. "Foo.Bar, Lib" becomes "Foo.Bar, Merged"; the assembly name
                    // is read after the generic arguments' brackets. A name without a comma makes
                    // names[1] throw.
                    if(mergedAssemblyName != null)
                    {
                        // LastIndexOf gives -1 when there is no ']', so nameEnd is 0 and the whole
                        // name is split. For "List`1[[System.Int32, mscorlib]], mscorlib", the
                        // tail ", mscorlib" splits into "" and " mscorlib", so the mscorlib branch
                        // reloads the original string unchanged.
                        int nameEnd = typeName.LastIndexOf(']') + 1;
                        var names = typeName.Substring(nameEnd).Split(',');
                        typeName = typeName.Substring(0, nameEnd) + names[0].Trim();
                        // Only the first two comma parts are used, so Version, Culture and similar
                        // parts fall into names[2] and beyond and are dropped from the redirected
                        // name.
                        if (names[1].Trim() != "mscorlib")
                        {
                            typeName = typeName + ", " + mergedAssemblyName;
                            type = Type.GetType(typeName);
                        }
                        else
                        {
                            type = Type.GetType(dto.ClosedTypes[i]);
                        }
                    }
                    else
                    {
                        type = Type.GetType(dto.ClosedTypes[i]);
                    }
                    // One unresolved type aborts the whole node, and no partial node is
                    // constructed.
                    if(type == null)
                    {
                        throw new InvalidOperationException("Type not found :  " + dto.ClosedTypes[i]);
                    }
                    closedTypes[i] = type;
                }
            }
            else
            {
                // Non-generic nodes get an empty type array rather than null.
                closedTypes = new Type[0];
            }

            // Content, parameters and pins are all applied to the constructed node and its
            // instance, so construction must come first.
            parentpatch.ConstructNode(CommandSource.FromFile, node, new NodeInstanceCreationArguments(metaData, closedTypes, new string[0]));
            try
            {
                node.LoadContent(fs);
            }
            catch (Exception ex)
            {
                project.Context.LogConsole.Log(NotificationSeverity.Error, ex.Message);
                // LoadContent wraps JSON failures, so the inner message carries the actual
                // deserialization error.
                if (ex.InnerException != null)
                {
                    project.Context.LogConsole.Log(NotificationSeverity.Error, ex.InnerException.Message);
                }
            }
            // LoadPatch always passes true here.
            if (applyParameters)
            {
                dto.LoadParameters(project.Context.LogConsole, node);
            }
            try
            {
                node.LoadPostPropertyContent(fs);
            }
            catch (Exception ex)
            {
                project.Context.LogConsole.Log(NotificationSeverity.Error, ex.Message);
                if (ex.InnerException != null)
                {
                    project.Context.LogConsole.Log(NotificationSeverity.Error, ex.InnerException.Message);
                }
            }
            // The folding and content visibility flags are copied last and do not depend on
            // whether any content loaded.
            node.Folded = dto.Folded;
            node.IsContentVisible = dto.IsContentVisible;

            return node;
        }

        /// <summary>
        /// Returns a clone in which every node and sub-patch gets a fresh GUID, with group and link
        /// references remapped; the entries of the input DTO are not reassigned. Nodes and patches
        /// share one map, so a link may join either kind. If two entries share a source id, the
        /// later one's new GUID wins in the map.
        /// </summary>
        public static PatchDTO ResetIds(this PatchDTO dto)
        {
            var result = dto.Clone();
            var idToIdDictionary = new Dictionary<Guid, Guid>();

            for(int i=0; i < dto.Nodes.Length; i++)
            {
                var src = dto.Nodes[i];
                // Source and copy entries are paired by index, which holds because Clone preserves
                // element order.
                var dst = result.Nodes[i];
                var newGuid = Guid.NewGuid();
                idToIdDictionary[src.Id] = newGuid;
                dst.Id = newGuid;
            }

            for (int i = 0; i < dto.Patches.Length; i++)
            {
                var src = dto.Patches[i];
                var dst = result.Patches[i];
                var newGuid = Guid.NewGuid();
                idToIdDictionary[src.Id] = newGuid;
                dst.Id = newGuid;
            }

            foreach (var group in result.Groups)
            {
                for(int i=0; i<group.NodeIds.Length; i++)
                {
                    // Group ids that are not nodes or patches of this DTO are left as they are.
                    if(idToIdDictionary.ContainsKey(group.NodeIds[i]))
                    {
                        group.NodeIds[i] = idToIdDictionary[group.NodeIds[i]];
                    }
                }
            }

            foreach(var link in result.Links)
            {
                // Unlike groups, links are remapped with the indexer, so an endpoint id missing
                // from the map throws KeyNotFoundException.
                link.NodeId1 = idToIdDictionary[link.NodeId1];
                link.NodeId2 = idToIdDictionary[link.NodeId2];
            }

            return result;
        }

        /// <summary>
        /// Loads a DTO into an existing patch, recursing into sub-patches. Renaming happens before
        /// any node is built, so metadata and pin lookups use current names. Suspend and Resume
        /// bracket the whole load, links included.
        /// </summary>
        public static void LoadPatch(this PatchDTO patchDTO, AbstractPatch patch, Project project, IGlobalNodeLister nodeLister, IVersionRenamer versionRenamer, ILogger logger, ISystemNotification systemNotifications, IFileSystem fileSystem, string mergedAssemblyName)
        {
            var stopWatch = Stopwatch.StartNew();
            logger.Log(NotificationSeverity.Info, "Loading patch " + patch.Id);
            patchDTO.Nodes.ApplyVersionRenamer(versionRenamer);
            patchDTO.Patches.ApplyVersionRenamer(versionRenamer);
            patch.Suspend();

            foreach (var ndto in patchDTO.Nodes)
            {
                try
                {
                    var n = ndto.LoadNode(patch, project, nodeLister, fileSystem, true, mergedAssemblyName);
                    // The title is set from the DTO after construction, because the node is built
                    // from dto.Name only.
                    if (n != null)
                    {
                        n.NodeContainer.SetTitle(ndto.Title);
                    }
                    else
                    {
                        // The placeholder keeps the saved id, title, position and system name, so
                        // LoadLinks can still find it through FindInvalidNode and log the links
                        // that touch it.
                        var errorNode = new InvalidNode(ndto.Id, ndto.Title, patch, new SharpDX.Vector2(ndto.X, ndto.Y), ndto.SystemName);
                        patch.AddInvalidNode(errorNode);

                        var notification = new Notification(NotificationSeverity.Error, ndto.SystemName + "not found");
                        systemNotifications.AddNotification(errorNode, notification);
                    }
                }
                catch (Exception e)
                {
                    // Thrown failures, such as an unresolved closed type, get the same placeholder
                    // as an unknown system name, plus log entries.
                    var errorNode = new InvalidNode(ndto.Id, ndto.Title, patch, new SharpDX.Vector2(ndto.X, ndto.Y), ndto.SystemName);
                    patch.AddInvalidNode(errorNode);

                    logger.Log(NotificationSeverity.Error, "Failed to load node :" + ndto.SystemName);
                    logger.Log(NotificationSeverity.Error, e.Message);
                    var notification = new Notification(NotificationSeverity.Error, ndto.SystemName + "failed to load");
                    systemNotifications.AddNotification(errorNode, notification);
                }
            }

            // Each sub-patch has its own try, so one failure is logged and the rest still load.
            foreach (var ndto in patchDTO.Patches)
            {
                try
                {
                    var n = ndto.LoadNode(patch, project, nodeLister, fileSystem, true, mergedAssemblyName);
                    if (n != null)
                    {
                        // A sub-patch's content lives in its own file at the root of the file
                        // system, named after the node id.
                        var filename = "/" + n.Id + ".flp";
                        var json = fileSystem.ReadAllText(filename);
                        var dto = PatchDTO.LoadFromString(json);
                        var childpatch = (AbstractPatch)n.AsPatch.Patch;
                        // The child patch takes the node's id before its content loads, so
                        // LoadLinks can later find its node by patch.Id. Nested patches load
                        // depth-first with the same renamer, file system and merged assembly name.
                        childpatch.SetUid(n.Id);              
                        dto.LoadPatch(childpatch, project, nodeLister, versionRenamer, logger, systemNotifications, fileSystem, mergedAssemblyName);
                        n.NodeContainer.SetTitle(ndto.Title);
                    }
                    else
                    {
                        var errorNode = new InvalidNode(ndto.Id, ndto.Title, patch, new SharpDX.Vector2(ndto.X, ndto.Y), ndto.SystemName);
                        patch.AddInvalidNode(errorNode);

                        logger.Log(NotificationSeverity.Error, "Failed to load patch :" + ndto.SystemName);
                        var notification = new Notification(NotificationSeverity.Error, ndto.SystemName + "failed to load");
                        systemNotifications.AddNotification(errorNode, notification);
                    }
                }
                catch (Exception e)
                {
                    logger.Log(NotificationSeverity.Error, "Failed to load patch :" + ndto.SystemName);
                    logger.Log(NotificationSeverity.Error, e.Message);
                }
            }

            // Links are wired only after all nodes and sub-patches exist. A throw that escapes
            // LoadLinks skips every link after the failing one.
            try
            {
                patchDTO.LoadLinks(patch, project, versionRenamer);
            }
            catch (Exception e)
            {
                logger.Log(NotificationSeverity.Error, "Failed to load links : " + patch.Id);
                logger.Log(NotificationSeverity.Error, e.Message);
            }
            patch.Resume();
            logger.Log(NotificationSeverity.Info, string.Format("Loaded patch {0} in {1} milliseconds", patch.Id.ToString(), stopWatch.Elapsed.TotalMilliseconds));
        }

        /// <summary>
        /// Wires saved links between nodes of this patch. Endpoints that are not real nodes fall
        /// back to invalid placeholders. A link with an endpoint that is missing entirely is logged
        /// and dropped. A link with missing pins, or with pins that cannot be joined, is kept as an
        /// InvalidLink. Otherwise the link is added and any converter settings are restored.
        /// </summary>
        public static void LoadLinks(this PatchDTO dto, IInternalPatch patch, Project project, IVersionRenamer versionRenamer)
        {
            foreach (var link in dto.Links)
            {
                var n1 = patch.FindNode(link.NodeId1);
                var n2 = patch.FindNode(link.NodeId2);
                if (n1 == null)
                {                
                    n1 = patch.FindInvalidNode(link.NodeId1);                
                }
                else if (versionRenamer != null)
                {
                    link.PinId1 = versionRenamer.GetPinName(n1.Metadata.SystemName, link.PinId1);
                }

                if (n2 == null)
                {
                    n2 = patch.FindInvalidNode(link.NodeId2);
                }
                else if (versionRenamer != null)
                {
                    link.PinId2 = versionRenamer.GetPinName(n2.Metadata.SystemName, link.PinId2);
                }

                if (n1 == null || n2 == null)
                {
                    var str = "Invalid Link: ";
                    // When both endpoints are missing, both ids are appended to the same message.
                    if (n1 == null)
                    {
                        str += "Node " + link.NodeId1 + " is null";
                    }

                    if (n2 == null)
                    {
                        str += "Node " + link.NodeId2 + " is null";
                    }
                    project.Context.LogConsole.Log(NotificationSeverity.Error, str);
                    continue;
                }

                var pin1 = n1.FindPin(link.PinId1);
                var pin2 = n2.FindPin(link.PinId2);
                if (pin1 == null || pin2 == null)
                {
                    var str = "Invalid Link: " + "Node " + link.NodeId1 + " : " + n1.Title;
                    str += "Node " + link.NodeId2 + " : " + n2.Title;
                    project.Context.LogConsole.Log(NotificationSeverity.Error, str);
                    str = " Pin1 : " + link.PinId1 + " Pin 2 " + link.PinId2;
                    project.Context.LogConsole.Log(NotificationSeverity.Error, str);
                    // FindNode on the root patch searches only its direct nodes, so the enclosing
                    // patch is named only when it sits directly under the root.
                    var p = project.MainGraph.RootPatch.FindNode(patch.Id);
                    if(p != null)
                    {
                        str = "Patch : " + p.Title;
                    }
                    project.Context.LogConsole.Log(NotificationSeverity.Error, str);

                    // The invalid link keeps the saved pin ids, because at least one of the pins
                    // does not exist.
                    patch.AddInvalidLink(new InvalidLink(n1, n2, link.PinId1, link.PinId2));
                    continue;
                }

                try
                {
                    if (PatchUtilities.CanCreate(pin1, pin2, false) == true)
                    {
                        var l = (Link)patch.AddLink(CommandSource.FromFile, pin1, pin2);     
                        // Converter settings are restored only when the new link got a
                        // configurable converter and the saved link carries params.
                        if(l.Converter != null && l.Converter is IConfigurableTypeConverter && link.Params != null)
                        {
                            var converter = l.Converter as IConfigurableTypeConverter;
                            link.LoadLinkConverterParameters(project, converter);
                        }
                    }
                    else
                    {
                        // Here both pins exist, so the invalid link records their actual names.
                        patch.AddInvalidLink(new InvalidLink(n1, n2, pin1.Name, pin2.Name));
                        var str = "Invalid Link Type: " + "Node " + link.NodeId1 + " Name:" + n1.Title + " " + pin1.Name + " ";
                        str += "Node " + link.NodeId2 + " Name:" + n2.Title + " " + pin2.Name + " ";
                        project.Context.LogConsole.Log(NotificationSeverity.Error, str);
                    }
                }
                catch (Exception ex)
                {
                    project.Context.LogConsole.Log(NotificationSeverity.Error, ex.Message);
                }
            }
        }
    }
}
