// Stand-in for Revit's API (RevitAPI.dll): an in-memory document. It holds its elements in creation order,
// finds them by class, category and element type, deletes them with their dependents, and its transactions
// really restore the elements as they were at Start when rolled back. Not Autodesk's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class ElementId : IEquatable<ElementId>
    {
        public ElementId(long value)
        {
            Value = value;
        }

        public long Value { get; }

        public static ElementId InvalidElementId { get; } = new ElementId(-1);

        public bool Equals(ElementId other) => other is not null && other.Value == Value;
        public override bool Equals(object obj) => Equals(obj as ElementId);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString(System.Globalization.CultureInfo.InvariantCulture);

        public static bool operator ==(ElementId left, ElementId right) => left is null ? right is null : left.Equals(right);
        public static bool operator !=(ElementId left, ElementId right) => !(left == right);
    }

    public class Document
    {
        private List<Element> _elements = new List<Element>();
        private readonly Dictionary<ElementId, Element> _byId = new Dictionary<ElementId, Element>();
        private readonly Dictionary<string, Element> _byUniqueId = new Dictionary<string, Element>(StringComparer.Ordinal);
        private long _nextId = 1;

        public Document()
        {
            Create = new Creation.Document(this);
            ProjectInformation = new ProjectInfo(this);
        }

        public Creation.Document Create { get; }
        public ProjectInfo ProjectInformation { get; }
        public bool IsFamilyDocument { get; internal set; }
        public bool IsWorkshared { get; internal set; }

        internal IEnumerable<Element> Elements => _elements;

        internal T Add<T>(T element) where T : Element
        {
            element.Id = new ElementId(_nextId++);
            element.UniqueId = Guid.NewGuid().ToString("D") + "-" + element.Id.Value.ToString("x8");
            Register(element);
            return element;
        }

        private void Register(Element element)
        {
            _elements.Add(element);
            _byId[element.Id] = element;
            _byUniqueId[element.UniqueId] = element;
        }

        internal bool Contains(Element element) =>
            element?.Id is not null && _byId.TryGetValue(element.Id, out var found) && ReferenceEquals(found, element);

        public Element GetElement(ElementId id) => id is not null && _byId.TryGetValue(id, out var element) ? element : null;

        public Element GetElement(string uniqueId) =>
            uniqueId is not null && _byUniqueId.TryGetValue(uniqueId, out var element) ? element : null;

        public ICollection<ElementId> Delete(ElementId elementId) => Delete(new[] { elementId });

        public ICollection<ElementId> Delete(ICollection<ElementId> elementIds)
        {
            var missing = elementIds.FirstOrDefault(id => GetElement(id) is null);
            if (missing is not null)
                throw new Exceptions.ArgumentException($"The element {missing} does not exist in the document.");

            var deleted = new List<ElementId>();
            var pending = new Queue<Element>(elementIds.Select(GetElement));
            while (pending.Count > 0)
            {
                var element = pending.Dequeue();
                if (!Contains(element))
                    continue;
                Unregister(element);
                deleted.Add(element.Id);
                foreach (var dependent in DependentsOf(element.Id))
                    pending.Enqueue(dependent);
            }
            return deleted;
        }

        internal IEnumerable<Element> DependentsOf(ElementId id) =>
            _elements.Where(e => e.HostId == id || e.GetTypeId() == id).ToList();

        private void Unregister(Element element)
        {
            _elements.Remove(element);
            _byId.Remove(element.Id);
            _byUniqueId.Remove(element.UniqueId);
        }

        /// <summary>
        /// Does nothing in this stub, whereas Revit's Regenerate updates the model's geometry and
        /// dependent values.
        /// </summary>
        public void Regenerate()
        {
        }

        internal Snapshot TakeSnapshot() =>
            new Snapshot(_elements.ToList(), _elements.ToDictionary(e => e, e => new Dictionary<string, object>(e.State)));

        internal void Restore(Snapshot snapshot)
        {
            _elements = new List<Element>();
            _byId.Clear();
            _byUniqueId.Clear();
            foreach (var element in snapshot.Elements)
            {
                element.State = new Dictionary<string, object>(snapshot.States[element]);
                Register(element);
            }
        }

        internal sealed record Snapshot(List<Element> Elements, Dictionary<Element, Dictionary<string, object>> States);
    }

    public enum TransactionStatus
    {
        Started,
        RolledBack,
        Committed
    }

    public class Transaction : IDisposable
    {
        private readonly Document _document;
        private Document.Snapshot _snapshot;

        /// <summary>
        /// The name is ignored here, whereas Revit shows a transaction's name in its undo list.
        /// </summary>
        public Transaction(Document document, string name)
        {
            _document = document;
        }

        /// <summary>
        /// Start takes a snapshot without checking for another open transaction, whereas Revit
        /// throws when one is already started on the document.
        /// </summary>
        public TransactionStatus Start()
        {
            _snapshot = _document.TakeSnapshot();
            return TransactionStatus.Started;
        }

        /// <summary>
        /// Commit here succeeds even without Start, whereas Revit throws for a transaction that was
        /// not started.
        /// </summary>
        public TransactionStatus Commit()
        {
            _snapshot = null;
            return TransactionStatus.Committed;
        }

        public TransactionStatus RollBack()
        {
            if (_snapshot is not null)
                _document.Restore(_snapshot);
            _snapshot = null;
            return TransactionStatus.RolledBack;
        }

        public void Dispose()
        {
            if (_snapshot is not null)
                RollBack();
        }
    }

    public class TransactionGroup : IDisposable
    {
        private readonly Transaction _transaction;

        public TransactionGroup(Document document, string name)
        {
            _transaction = new Transaction(document, name);
        }

        public TransactionStatus Start() => _transaction.Start();
        public TransactionStatus Assimilate() => _transaction.Commit();
        public TransactionStatus RollBack() => _transaction.RollBack();
        public void Dispose() => _transaction.Dispose();
    }

    public class ElementFilter
    {
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        private readonly Document _document;
        private readonly List<Func<Element, bool>> _filters = new List<Func<Element, bool>>();

        public FilteredElementCollector(Document document)
        {
            _document = document;
        }

        public FilteredElementCollector OfClass(Type type) => Where(type.IsInstanceOfType);

        public FilteredElementCollector OfCategory(BuiltInCategory category) =>
            Where(e => e.Category?.BuiltInCategory == category);

        public FilteredElementCollector WhereElementIsElementType() => Where(e => e is ElementType);

        public FilteredElementCollector WhereElementIsNotElementType() => Where(e => e is not ElementType);

        public IList<Element> ToElements() => this.ToList();

        /// <summary>
        /// With no filter applied, this stub returns every element, whereas Revit throws when an
        /// unfiltered collector is iterated.
        /// </summary>
        public IEnumerator<Element> GetEnumerator() =>
            _document.Elements.Where(e => _filters.All(f => f(e))).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private FilteredElementCollector Where(Func<Element, bool> filter)
        {
            _filters.Add(filter);
            return this;
        }
    }

    public class ElementSet
    {
    }

    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_Floors,
        OST_StructuralFoundation,
        OST_Grids,
        OST_ProfileFamilies
    }

    public class Category
    {
        private static readonly Dictionary<string, Category> Known = new Dictionary<string, Category>(StringComparer.Ordinal);

        private Category(string name, BuiltInCategory builtInCategory)
        {
            Name = name;
            BuiltInCategory = builtInCategory;
        }

        public string Name { get; }
        public BuiltInCategory BuiltInCategory { get; }

        internal static Category Get(string name)
        {
            lock (Known)
            {
                if (!Known.TryGetValue(name, out var category))
                {
                    var builtIn = name switch
                    {
                        "Floors" => BuiltInCategory.OST_Floors,
                        "Structural Foundations" => BuiltInCategory.OST_StructuralFoundation,
                        "Grids" => BuiltInCategory.OST_Grids,
                        "Profiles" => BuiltInCategory.OST_ProfileFamilies,
                        _ => BuiltInCategory.INVALID
                    };
                    Known[name] = category = new Category(name, builtIn);
                }
                return category;
            }
        }
    }

    public class ProjectInfo : Element
    {
        internal ProjectInfo(Document document) : base(document, "Project Information")
        {
            document.Add(this);
        }

        public string Number { get => Get<string>("number"); set => Put("number", value); }
        public string BuildingName { get => Get<string>("building"); set => Put("building", value); }
        public string Address { get => Get<string>("address"); set => Put("address", value); }
        public string ClientName { get => Get<string>("client"); set => Put("client", value); }
    }
}
