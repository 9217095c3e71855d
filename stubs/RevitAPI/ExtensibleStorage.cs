// Stand-in for Revit's API (RevitAPI.dll): extensible storage, the schema-described data that an add-in keeps on
// elements of the document (a DataStorage element holds data that belongs to no other element). Entities are
// stored as copies in the element's state, so that a transaction rollback restores them. Not Autodesk's code.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public class DataStorage : Element
    {
        private DataStorage(Document document) : base(document, null)
        {
        }

        public static DataStorage Create(Document document) => document.Add(new DataStorage(document));
    }

    public class SchemaBuilder
    {
        private readonly Guid _guid;
        private readonly Dictionary<string, Type> _fields = new Dictionary<string, Type>(StringComparer.Ordinal);
        private string _name;

        public SchemaBuilder(Guid guid)
        {
            _guid = guid;
        }

        /// <summary>
        /// Any name is taken here, unlike Revit, whose builder refuses a schema name that is not
        /// acceptable with an ArgumentException.
        /// </summary>
        public void SetSchemaName(string schemaName) => _name = schemaName;

        /// <summary>
        /// The field is added without giving anything back in this stub, unlike Revit, where
        /// AddSimpleField returns a FieldBuilder for further settings on the field.
        /// </summary>
        public void AddSimpleField(string fieldName, Type fieldType) => _fields.Add(fieldName, fieldType);

        public Schema Finish() => Schema.Register(new Schema(_guid, _name, _fields));
    }

    public class Schema
    {
        private static readonly Dictionary<Guid, Schema> Registered = new Dictionary<Guid, Schema>();

        internal Schema(Guid guid, string name, IReadOnlyDictionary<string, Type> fields)
        {
            GUID = guid;
            SchemaName = name;
            Fields = fields;
        }

        public Guid GUID { get; }
        public string SchemaName { get; }
        internal IReadOnlyDictionary<string, Type> Fields { get; }

        public static Schema Lookup(Guid guid)
        {
            lock (Registered)
                return Registered.TryGetValue(guid, out var schema) ? schema : null;
        }

        internal static Schema Register(Schema schema)
        {
            lock (Registered)
            {
                if (Registered.ContainsKey(schema.GUID))
                    throw new Exceptions.ArgumentException("A schema with this GUID already exists.");
                Registered.Add(schema.GUID, schema);
                return schema;
            }
        }
    }

    public class Entity
    {
        private readonly Dictionary<string, object> _values;

        public Entity()
        {
        }

        public Entity(Schema schema)
        {
            Schema = schema;
            _values = new Dictionary<string, object>(StringComparer.Ordinal);
        }

        internal Entity(Entity source) : this(source.Schema)
        {
            foreach (var pair in source._values)
                _values.Add(pair.Key, pair.Value);
        }

        public Schema Schema { get; }

        public bool IsValid() => Schema is not null;

        public void Set<FieldType>(string fieldName, FieldType value)
        {
            if (!Schema.Fields.TryGetValue(fieldName, out var type) || type != typeof(FieldType))
                throw new Exceptions.ArgumentException($"The schema has no field \"{fieldName}\" of type {typeof(FieldType).Name}.");
            _values[fieldName] = value;
        }

        public FieldType Get<FieldType>(string fieldName)
        {
            if (!Schema.Fields.ContainsKey(fieldName))
                throw new Exceptions.ArgumentException($"The schema has no field \"{fieldName}\".");
            return _values.TryGetValue(fieldName, out var value) ? (FieldType)value : default;
        }
    }
}

namespace Autodesk.Revit.DB
{
    using Autodesk.Revit.DB.ExtensibleStorage;

    public partial class Element
    {
        public void SetEntity(Entity entity) => Put("entity:" + entity.Schema.GUID, new Entity(entity));

        public Entity GetEntity(Schema schema) =>
            State.TryGetValue("entity:" + schema.GUID, out var stored) ? new Entity((Entity)stored) : new Entity();
    }
}
