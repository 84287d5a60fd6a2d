// Stand-in for the Entity Framework 6 provider for PostgreSQL (EntityFramework6.Npgsql): turns the
// command trees that Entity Framework builds from the program's LINQ queries and SaveChanges calls
// into PostgreSQL SQL. Every relational node becomes one SELECT over the SELECT of its input; the
// columns of nested rows (joins, applies) are named by their property path, so every level can
// address them.
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Globalization;
using System.Linq;
using System.Text;

namespace EntityFramework6.Npgsql
{
    /// <summary>
    /// Generate sends query trees to Statement, which recurses through the relational nodes and
    /// calls Scalar for predicates, keys and projected values. Insert, update and delete trees go
    /// to builders that first set the dml flag. Once that flag is set, each constant becomes a
    /// numbered parameter appended to DmlParameters, with its type at the same index in
    /// DmlParameterTypes, unless the generator was built with inlineConstants; callers read both
    /// lists after Generate returns. aliasOf lets a sort, group or modification variable resolve to
    /// another binding's alias, and aliasCount numbers fresh N aliases. This state builds up over
    /// the instance's life, and dml is never reset.
    /// </summary>
    internal class NpgsqlSqlGenerator
    {
        /// <summary>Values of the constants of insert, update and delete trees, sent as parameters.</summary>
        internal readonly List<KeyValuePair<string, object>> DmlParameters = new List<KeyValuePair<string, object>>();
        internal readonly List<TypeUsage> DmlParameterTypes = new List<TypeUsage>();

        /// <summary>True when constants of modification trees go inline (migration history statements).</summary>
        private readonly bool inlineConstants;
        private bool dml;
        private readonly Dictionary<string, string> aliasOf = new Dictionary<string, string>();
        private int aliasCount;

        internal NpgsqlSqlGenerator(bool inlineConstants = false)
        {
            this.inlineConstants = inlineConstants;
        }

        internal string Generate(DbCommandTree tree)
        {
            switch (tree)
            {
                case DbQueryCommandTree query: return Statement(query.Query);
                case DbInsertCommandTree insert: return Insert(insert);
                case DbUpdateCommandTree update: return Update(update);
                case DbDeleteCommandTree delete: return Delete(delete);
                default: throw new NotSupportedException("Command tree " + tree.GetType().Name + " is not supported.");
            }
        }

        // ----- names -----

        internal static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>PostgreSQL keeps 63 characters of a name: longer names get a stable short form.</summary>
        internal static string ShortName(string name)
        {
            if (Encoding.UTF8.GetByteCount(name) <= 63) return name;
            uint hash = 2166136261;
            foreach (var c in name) { hash = (hash ^ c) * 16777619; }
            return name.Substring(0, 50) + "_" + hash.ToString("x8");
        }

        private static string ColumnName(IList<string> path)
        {
            return path.Count == 0 ? "X" : ShortName(string.Join(".", path));
        }

        private string Alias(string variable)
        {
            return aliasOf.TryGetValue(variable, out var alias) ? alias : variable;
        }

        private string NewAlias()
        {
            return "N" + (++aliasCount);
        }

        internal static string TableName(EntitySetBase set)
        {
            var table = set.MetadataProperties.TryGetValue("Table", false, out var t) && t.Value != null ? (string)t.Value : set.Name;
            var schema = set.MetadataProperties.TryGetValue("Schema", false, out var s) && s.Value != null ? (string)s.Value : set.EntityContainer.Name;
            return Quote(schema) + "." + Quote(table);
        }

        // ----- types -----

        private static TypeUsage ElementType(TypeUsage collection)
        {
            return ((CollectionType)collection.EdmType).TypeUsage;
        }

        private static bool IsStructured(TypeUsage type)
        {
            return type.EdmType is RowType || type.EdmType is StructuralType && !(type.EdmType is PrimitiveType);
        }

        private static IEnumerable<EdmMember> Members(TypeUsage type)
        {
            if (type.EdmType is RowType row) return row.Properties;
            if (type.EdmType is EntityType entity) return entity.Properties;
            return ((StructuralType)type.EdmType).Members;
        }

        /// <summary>The primitive leaves of a type, by property path, in declaration order.</summary>
        private static List<List<string>> Leaves(TypeUsage type)
        {
            var result = new List<List<string>>();
            AddLeaves(type, new List<string>(), result);
            return result;
        }

        private static void AddLeaves(TypeUsage type, List<string> prefix, List<List<string>> result)
        {
            if (!IsStructured(type))
            {
                result.Add(prefix);
                return;
            }
            foreach (var member in Members(type))
            {
                AddLeaves(member.TypeUsage, new List<string>(prefix) { member.Name }, result);
            }
        }

        private static TypeUsage LeafType(TypeUsage type, IList<string> path)
        {
            foreach (var name in path)
            {
                type = Members(type).First(m => m.Name == name).TypeUsage;
            }
            return type;
        }

        internal static string StoreTypeName(TypeUsage type)
        {
            var name = type.EdmType.Name;
            if (type.EdmType is PrimitiveType primitive && primitive.NamespaceName == "Edm")
            {
                switch (primitive.PrimitiveTypeKind)
                {
                    case PrimitiveTypeKind.Boolean: return "bool";
                    case PrimitiveTypeKind.Byte:
                    case PrimitiveTypeKind.SByte:
                    case PrimitiveTypeKind.Int16: return "int2";
                    case PrimitiveTypeKind.Int32: return "int4";
                    case PrimitiveTypeKind.Int64: return "int8";
                    case PrimitiveTypeKind.Single: return "float4";
                    case PrimitiveTypeKind.Double: return "float8";
                    case PrimitiveTypeKind.Decimal: return "numeric";
                    case PrimitiveTypeKind.String: return "text";
                    case PrimitiveTypeKind.Binary: return "bytea";
                    case PrimitiveTypeKind.DateTime: return "timestamp";
                    case PrimitiveTypeKind.DateTimeOffset: return "timestamptz";
                    case PrimitiveTypeKind.Time: return "interval";
                    case PrimitiveTypeKind.Guid: return "uuid";
                }
            }
            return name;
        }

        private static PrimitiveTypeKind Kind(TypeUsage type)
        {
            return type.EdmType is PrimitiveType p ? p.PrimitiveTypeKind : PrimitiveTypeKind.Int32;
        }

        // ----- relational expressions -----

        /// <summary>A FROM item for a relational expression: a table or a parenthesized SELECT.</summary>
        private string FromItem(DbExpression e)
        {
            if (e is DbScanExpression scan)
            {
                return TableName(scan.Target);
            }
            return "(" + Statement(e) + ")";
        }

        /// <summary>Selects every leaf of the element type of a bound input, under a name prefix.</summary>
        private IEnumerable<string> SelectBinding(string variable, TypeUsage elementType, IList<string> prefix)
        {
            foreach (var leaf in Leaves(elementType))
            {
                var output = new List<string>(prefix);
                output.AddRange(leaf);
                yield return Quote(Alias(variable)) + "." + Quote(ColumnName(leaf)) + " AS " + Quote(ColumnName(output));
            }
        }

        private string SelectAll(DbExpressionBinding binding)
        {
            return string.Join(", ", SelectBinding(binding.VariableName, binding.VariableType, new string[0]));
        }

        private string Bind(DbExpressionBinding binding)
        {
            return FromItem(binding.Expression) + " AS " + Quote(Alias(binding.VariableName));
        }

        private string OrderBy(IList<DbSortClause> keys)
        {
            return " ORDER BY " + string.Join(", ", keys.Select(k => Scalar(k.Expression) + (k.Ascending ? " ASC" : " DESC") + (k.Ascending ? " NULLS FIRST" : " NULLS LAST")));
        }

        /// <summary>A full SELECT statement whose columns are the leaves of the element type of e.</summary>
        internal string Statement(DbExpression e)
        {
            switch (e)
            {
                case DbScanExpression scan:
                    {
                        var alias = NewAlias();
                        return "SELECT " + string.Join(", ", SelectBinding(alias, ElementType(scan.ResultType), new string[0])) + " FROM " + TableName(scan.Target) + " AS " + Quote(alias);
                    }
                case DbFilterExpression filter:
                    return "SELECT " + SelectAll(filter.Input) + " FROM " + Bind(filter.Input) + " WHERE " + Scalar(filter.Predicate);
                case DbProjectExpression project:
                    {
                        if (project.Input.Expression is DbSortExpression sort)
                        {
                            aliasOf[project.Input.VariableName] = Alias(sort.Input.VariableName);
                            return "SELECT " + Projection(project.Projection) + " FROM " + Bind(sort.Input) + OrderBy(sort.SortOrder);
                        }
                        return "SELECT " + Projection(project.Projection) + " FROM " + Bind(project.Input);
                    }
                case DbSortExpression sort:
                    return "SELECT " + SelectAll(sort.Input) + " FROM " + Bind(sort.Input) + OrderBy(sort.SortOrder);
                case DbSkipExpression skip:
                    return "SELECT " + SelectAll(skip.Input) + " FROM " + Bind(skip.Input) + OrderBy(skip.SortOrder) + " OFFSET " + Scalar(skip.Count);
                case DbLimitExpression limit:
                    {
                        if (limit.Argument is DbSortExpression sort)
                        {
                            return "SELECT " + SelectAll(sort.Input) + " FROM " + Bind(sort.Input) + OrderBy(sort.SortOrder) + " LIMIT " + Scalar(limit.Limit);
                        }
                        if (limit.Argument is DbSkipExpression skip)
                        {
                            return "SELECT " + SelectAll(skip.Input) + " FROM " + Bind(skip.Input) + OrderBy(skip.SortOrder) + " OFFSET " + Scalar(skip.Count) + " LIMIT " + Scalar(limit.Limit);
                        }
                        if (limit.Argument is DbProjectExpression project && project.Input.Expression is DbSortExpression projectSort)
                        {
                            return Statement(project) + " LIMIT " + Scalar(limit.Limit);
                        }
                        return "SELECT * FROM " + FromItem(limit.Argument) + " AS " + Quote(NewAlias()) + " LIMIT " + Scalar(limit.Limit);
                    }
                case DbDistinctExpression distinct:
                    return "SELECT DISTINCT * FROM " + FromItem(distinct.Argument) + " AS " + Quote(NewAlias());
                case DbJoinExpression join:
                    return Join(join.Left, join.Right, join.ExpressionKind, join.JoinCondition);
                case DbCrossJoinExpression cross:
                    {
                        var select = new List<string>();
                        foreach (var input in cross.Inputs)
                        {
                            select.AddRange(SelectBinding(input.VariableName, input.VariableType, new[] { input.VariableName }));
                        }
                        return "SELECT " + string.Join(", ", select) + " FROM " + string.Join(" CROSS JOIN ", cross.Inputs.Select(Bind));
                    }
                case DbApplyExpression apply:
                    {
                        var select = SelectBinding(apply.Input.VariableName, apply.Input.VariableType, new[] { apply.Input.VariableName })
                            .Concat(SelectBinding(apply.Apply.VariableName, apply.Apply.VariableType, new[] { apply.Apply.VariableName }));
                        var joinKind = apply.ExpressionKind == DbExpressionKind.CrossApply ? " CROSS JOIN LATERAL " : " LEFT JOIN LATERAL ";
                        return "SELECT " + string.Join(", ", select) + " FROM " + Bind(apply.Input) + joinKind + Bind(apply.Apply) + (apply.ExpressionKind == DbExpressionKind.CrossApply ? "" : " ON TRUE");
                    }
                case DbGroupByExpression groupBy:
                    {
                        aliasOf[groupBy.Input.GroupVariableName] = Alias(groupBy.Input.VariableName);
                        var row = (RowType)ElementType(groupBy.ResultType).EdmType;
                        var select = new List<string>();
                        for (var i = 0; i < groupBy.Keys.Count; i++)
                        {
                            select.Add(Scalar(groupBy.Keys[i]) + " AS " + Quote(row.Properties[i].Name));
                        }
                        for (var i = 0; i < groupBy.Aggregates.Count; i++)
                        {
                            select.Add(Aggregate(groupBy.Aggregates[i]) + " AS " + Quote(row.Properties[groupBy.Keys.Count + i].Name));
                        }
                        var sql = "SELECT " + string.Join(", ", select) + " FROM " + FromItem(groupBy.Input.Expression) + " AS " + Quote(Alias(groupBy.Input.VariableName));
                        if (groupBy.Keys.Count > 0)
                        {
                            sql += " GROUP BY " + string.Join(", ", groupBy.Keys.Select(Scalar));
                        }
                        return sql;
                    }
                case DbUnionAllExpression union:
                    return SetOperation(union, "UNION ALL");
                case DbIntersectExpression intersect:
                    return SetOperation(intersect, "INTERSECT");
                case DbExceptExpression except:
                    return SetOperation(except, "EXCEPT");
                case DbNewInstanceExpression collection:
                    {
                        var element = ElementType(collection.ResultType);
                        if (collection.Arguments.Count == 0)
                        {
                            return "SELECT " + string.Join(", ", Leaves(element).Select(l => "CAST(NULL AS " + StoreTypeName(LeafType(element, l)) + ") AS " + Quote(ColumnName(l)))) + " WHERE FALSE";
                        }
                        return string.Join(" UNION ALL ", collection.Arguments.Select(a => "SELECT " + Projection(a)));
                    }
                case DbElementExpression element:
                    return Statement(element.Argument);
                default:
                    throw new NotSupportedException("Expression " + e.ExpressionKind + " is not supported as a query.");
            }
        }

        private string Join(DbExpressionBinding left, DbExpressionBinding right, DbExpressionKind kind, DbExpression condition)
        {
            var select = SelectBinding(left.VariableName, left.VariableType, new[] { left.VariableName })
                .Concat(SelectBinding(right.VariableName, right.VariableType, new[] { right.VariableName }));
            string joinKind;
            switch (kind)
            {
                case DbExpressionKind.InnerJoin: joinKind = " INNER JOIN "; break;
                case DbExpressionKind.LeftOuterJoin: joinKind = " LEFT OUTER JOIN "; break;
                case DbExpressionKind.FullOuterJoin: joinKind = " FULL OUTER JOIN "; break;
                default: joinKind = " CROSS JOIN "; break;
            }
            var sql = "SELECT " + string.Join(", ", select) + " FROM " + Bind(left) + joinKind + Bind(right);
            if (kind != DbExpressionKind.CrossJoin)
            {
                sql += " ON " + Scalar(condition);
            }
            return sql;
        }

        private string SetOperation(DbBinaryExpression e, string op)
        {
            var resultLeaves = Leaves(ElementType(e.ResultType));
            var leftLeaves = Leaves(ElementType(e.Left.ResultType));
            var alias = NewAlias();
            var select = resultLeaves.Select((l, i) => Quote(alias) + "." + Quote(ColumnName(leftLeaves[i])) + " AS " + Quote(ColumnName(l)));
            return "SELECT " + string.Join(", ", select) + " FROM ((" + Statement(e.Left) + ") " + op + " (" + Statement(e.Right) + ")) AS " + Quote(alias);
        }

        /// <summary>The select list of a projection: one column per primitive leaf.</summary>
        private string Projection(DbExpression projection)
        {
            var columns = new List<string>();
            Flatten(projection, new List<string>(), columns);
            return string.Join(", ", columns);
        }

        private void Flatten(DbExpression e, List<string> path, List<string> columns)
        {
            if (!IsStructured(e.ResultType))
            {
                columns.Add(Scalar(e) + " AS " + Quote(ColumnName(path)));
                return;
            }
            if (e is DbNewInstanceExpression instance)
            {
                var members = Members(e.ResultType).ToList();
                for (var i = 0; i < members.Count; i++)
                {
                    Flatten(instance.Arguments[i], new List<string>(path) { members[i].Name }, columns);
                }
                return;
            }
            if (e is DbNullExpression)
            {
                foreach (var leaf in Leaves(e.ResultType))
                {
                    columns.Add("CAST(NULL AS " + StoreTypeName(LeafType(e.ResultType, leaf)) + ") AS " + Quote(ColumnName(path.Concat(leaf).ToList())));
                }
                return;
            }
            // A variable or a property path that holds a row: copy its columns.
            var source = PathOf(e, out var variable);
            if (variable == null)
            {
                throw new NotSupportedException("Structured expression " + e.ExpressionKind + " is not supported in a projection.");
            }
            foreach (var leaf in Leaves(e.ResultType))
            {
                columns.Add(Quote(Alias(variable)) + "." + Quote(ColumnName(source.Concat(leaf).ToList())) + " AS " + Quote(ColumnName(path.Concat(leaf).ToList())));
            }
        }

        /// <summary>For var.a.b returns [a, b] and the variable name; null variable when e is no such path.</summary>
        private static List<string> PathOf(DbExpression e, out string variable)
        {
            var path = new List<string>();
            while (e is DbPropertyExpression property)
            {
                path.Insert(0, property.Property.Name);
                e = property.Instance;
            }
            variable = (e as DbVariableReferenceExpression)?.VariableName;
            return path;
        }

        private string Aggregate(DbAggregate aggregate)
        {
            var function = ((DbFunctionAggregate)aggregate).Function;
            var argument = aggregate.Arguments.Count > 0 ? Scalar(aggregate.Arguments[0]) : "*";
            var distinct = ((DbFunctionAggregate)aggregate).Distinct ? "DISTINCT " : "";
            string name;
            switch (function.Name)
            {
                case "Count":
                case "BigCount": name = "COUNT"; break;
                case "Max": name = "MAX"; break;
                case "Min": name = "MIN"; break;
                case "Sum": name = "SUM"; break;
                case "Avg": name = "AVG"; break;
                case "StDev": name = "STDDEV_SAMP"; break;
                case "StDevP": name = "STDDEV_POP"; break;
                case "Var": name = "VAR_SAMP"; break;
                case "VarP": name = "VAR_POP"; break;
                default: throw new NotSupportedException("Aggregate " + function.Name + " is not supported.");
            }
            return "CAST(" + name + "(" + distinct + argument + ") AS " + StoreTypeName(aggregate.ResultType) + ")";
        }

        // ----- scalar expressions -----

        internal string Scalar(DbExpression e)
        {
            switch (e)
            {
                case DbConstantExpression constant:
                    if (dml && !inlineConstants)
                    {
                        return Parameter(constant.Value, constant.ResultType);
                    }
                    return Literal(constant.Value, constant.ResultType);
                case DbNullExpression _:
                    return "CAST(NULL AS " + StoreTypeName(e.ResultType) + ")";
                case DbParameterReferenceExpression parameter:
                    return "@" + parameter.ParameterName;
                case DbPropertyExpression property:
                    {
                        var path = PathOf(property, out var variable);
                        if (variable != null)
                        {
                            return dml ? Quote(path.Last()) : Quote(Alias(variable)) + "." + Quote(ColumnName(path));
                        }
                        if (property.Instance is DbNewInstanceExpression instance)
                        {
                            var members = Members(instance.ResultType).ToList();
                            return Scalar(instance.Arguments[members.FindIndex(m => m.Name == property.Property.Name)]);
                        }
                        if (property.Instance is DbElementExpression element)
                        {
                            var alias = NewAlias();
                            return "(SELECT " + Quote(alias) + "." + Quote(ColumnName(new[] { property.Property.Name })) + " FROM (" + Statement(element.Argument) + ") AS " + Quote(alias) + " LIMIT 1)";
                        }
                        throw new NotSupportedException("Property access on " + property.Instance.ExpressionKind + " is not supported.");
                    }
                case DbVariableReferenceExpression variable:
                    return Quote(Alias(variable.VariableName)) + "." + Quote(ColumnName(new string[0]));
                case DbComparisonExpression comparison:
                    {
                        string op;
                        switch (comparison.ExpressionKind)
                        {
                            case DbExpressionKind.Equals: op = " = "; break;
                            case DbExpressionKind.NotEquals: op = " <> "; break;
                            case DbExpressionKind.LessThan: op = " < "; break;
                            case DbExpressionKind.LessThanOrEquals: op = " <= "; break;
                            case DbExpressionKind.GreaterThan: op = " > "; break;
                            default: op = " >= "; break;
                        }
                        return "(" + Scalar(comparison.Left) + op + Scalar(comparison.Right) + ")";
                    }
                case DbAndExpression and:
                    return "(" + Scalar(and.Left) + " AND " + Scalar(and.Right) + ")";
                case DbOrExpression or:
                    return "(" + Scalar(or.Left) + " OR " + Scalar(or.Right) + ")";
                case DbNotExpression not:
                    return "(NOT " + Scalar(not.Argument) + ")";
                case DbIsNullExpression isNull:
                    return "(" + Scalar(isNull.Argument) + " IS NULL)";
                case DbArithmeticExpression arithmetic:
                    {
                        if (arithmetic.ExpressionKind == DbExpressionKind.UnaryMinus)
                        {
                            return "(-" + Scalar(arithmetic.Arguments[0]) + ")";
                        }
                        string op;
                        switch (arithmetic.ExpressionKind)
                        {
                            case DbExpressionKind.Plus: op = " + "; break;
                            case DbExpressionKind.Minus: op = " - "; break;
                            case DbExpressionKind.Multiply: op = " * "; break;
                            case DbExpressionKind.Divide: op = " / "; break;
                            default: op = " % "; break;
                        }
                        return "(" + Scalar(arithmetic.Arguments[0]) + op + Scalar(arithmetic.Arguments[1]) + ")";
                    }
                case DbLikeExpression like:
                    {
                        var escape = like.Escape is DbNullExpression ? "''" : Scalar(like.Escape);
                        return "(" + Scalar(like.Argument) + " LIKE " + Scalar(like.Pattern) + " ESCAPE " + escape + ")";
                    }
                case DbCastExpression cast:
                    return "CAST(" + Scalar(cast.Argument) + " AS " + StoreTypeName(cast.ResultType) + ")";
                case DbCaseExpression caseExpression:
                    {
                        var sb = new StringBuilder("CASE");
                        for (var i = 0; i < caseExpression.When.Count; i++)
                        {
                            sb.Append(" WHEN ").Append(Scalar(caseExpression.When[i])).Append(" THEN ").Append(Scalar(caseExpression.Then[i]));
                        }
                        return sb.Append(" ELSE ").Append(Scalar(caseExpression.Else)).Append(" END").ToString();
                    }
                case DbIsEmptyExpression isEmpty:
                    return "(NOT EXISTS (" + Statement(isEmpty.Argument) + "))";
                case DbElementExpression element:
                    return "(" + Statement(element.Argument) + ")";
                case DbInExpression inExpression:
                    return "(" + Scalar(inExpression.Item) + " IN (" + string.Join(", ", inExpression.List.Select(Scalar)) + "))";
                case DbFunctionExpression function:
                    return Function(function);
                default:
                    throw new NotSupportedException("Expression " + e.ExpressionKind + " is not supported.");
            }
        }

        private string Parameter(object value, TypeUsage type)
        {
            var name = "p" + DmlParameters.Count;
            DmlParameters.Add(new KeyValuePair<string, object>(name, value));
            DmlParameterTypes.Add(type);
            return "@" + name;
        }

        internal static string Literal(object value, TypeUsage type)
        {
            var typeName = StoreTypeName(type);
            switch (value)
            {
                case null: return "CAST(NULL AS " + typeName + ")";
                case bool b: return b ? "TRUE" : "FALSE";
                case string s: return "'" + s.Replace("'", "''") + "'";
                case DateTime d: return "TIMESTAMP '" + d.ToString("yyyy-MM-dd HH:mm:ss.ffffff", CultureInfo.InvariantCulture) + "'";
                case DateTimeOffset d: return "TIMESTAMPTZ '" + d.ToString("yyyy-MM-dd HH:mm:ss.ffffffzzz", CultureInfo.InvariantCulture) + "'";
                case TimeSpan t: return "INTERVAL '" + t.TotalSeconds.ToString(CultureInfo.InvariantCulture) + " seconds'";
                case Guid g: return "CAST('" + g + "' AS uuid)";
                case byte[] bytes: return "CAST('\\x" + BitConverter.ToString(bytes).Replace("-", "") + "' AS bytea)";
                case double d: return "CAST(" + d.ToString("R", CultureInfo.InvariantCulture) + " AS " + typeName + ")";
                case float f: return "CAST(" + f.ToString("R", CultureInfo.InvariantCulture) + " AS " + typeName + ")";
                case IFormattable number: return "CAST(" + number.ToString(null, CultureInfo.InvariantCulture) + " AS " + typeName + ")";
                default: return "'" + value.ToString().Replace("'", "''") + "'";
            }
        }

        private string Function(DbFunctionExpression function)
        {
            var args = function.Arguments.Select(Scalar).ToList();
            if (function.Function.NamespaceName != "Edm")
            {
                return function.Function.Name + "(" + string.Join(", ", args) + ")";
            }
            switch (function.Function.Name)
            {
                case "Concat": return "(" + args[0] + " || " + args[1] + ")";
                case "Contains": return "(STRPOS(" + args[0] + ", " + args[1] + ") > 0)";
                case "StartsWith": return "(STRPOS(" + args[0] + ", " + args[1] + ") = 1)";
                case "EndsWith": return "(RIGHT(" + args[0] + ", LENGTH(" + args[1] + ")) = " + args[1] + ")";
                case "IndexOf": return "STRPOS(" + args[1] + ", " + args[0] + ")";
                case "Length": return "CHAR_LENGTH(" + args[0] + ")";
                case "ToLower": return "LOWER(" + args[0] + ")";
                case "ToUpper": return "UPPER(" + args[0] + ")";
                case "Trim": return "BTRIM(" + args[0] + ")";
                case "LTrim": return "LTRIM(" + args[0] + ")";
                case "RTrim": return "RTRIM(" + args[0] + ")";
                case "Left": return "LEFT(" + args[0] + ", " + args[1] + ")";
                case "Right": return "RIGHT(" + args[0] + ", " + args[1] + ")";
                case "Substring": return "SUBSTR(" + args[0] + ", " + args[1] + ", " + args[2] + ")";
                case "Replace": return "REPLACE(" + args[0] + ", " + args[1] + ", " + args[2] + ")";
                case "Reverse": return "REVERSE(" + args[0] + ")";
                case "Year": return "CAST(DATE_PART('year', " + args[0] + ") AS int4)";
                case "Month": return "CAST(DATE_PART('month', " + args[0] + ") AS int4)";
                case "Day": return "CAST(DATE_PART('day', " + args[0] + ") AS int4)";
                case "Hour": return "CAST(DATE_PART('hour', " + args[0] + ") AS int4)";
                case "Minute": return "CAST(DATE_PART('minute', " + args[0] + ") AS int4)";
                case "Second": return "CAST(DATE_PART('second', " + args[0] + ") AS int4)";
                case "Millisecond": return "CAST(DATE_PART('milliseconds', " + args[0] + ") AS int4) % 1000";
                case "DayOfYear": return "CAST(DATE_PART('doy', " + args[0] + ") AS int4)";
                case "CurrentDateTime": return "LOCALTIMESTAMP";
                case "CurrentUtcDateTime": return "(NOW() AT TIME ZONE 'UTC')";
                case "CurrentDateTimeOffset": return "NOW()";
                case "TruncateTime": return "DATE_TRUNC('day', " + args[0] + ")";
                case "CreateDateTime": return "MAKE_TIMESTAMP(" + string.Join(", ", args) + ")";
                case "AddYears": return "(" + args[0] + " + " + args[1] + " * INTERVAL '1 year')";
                case "AddMonths": return "(" + args[0] + " + " + args[1] + " * INTERVAL '1 month')";
                case "AddDays": return "(" + args[0] + " + " + args[1] + " * INTERVAL '1 day')";
                case "AddHours": return "(" + args[0] + " + " + args[1] + " * INTERVAL '1 hour')";
                case "AddMinutes": return "(" + args[0] + " + " + args[1] + " * INTERVAL '1 minute')";
                case "AddSeconds": return "(" + args[0] + " + " + args[1] + " * INTERVAL '1 second')";
                case "DiffDays": return "CAST(DATE_PART('day', DATE_TRUNC('day', " + args[1] + ") - DATE_TRUNC('day', " + args[0] + ")) AS int4)";
                case "DiffHours": return "CAST(FLOOR(EXTRACT(EPOCH FROM (" + args[1] + " - " + args[0] + ")) / 3600) AS int4)";
                case "DiffMinutes": return "CAST(FLOOR(EXTRACT(EPOCH FROM (" + args[1] + " - " + args[0] + ")) / 60) AS int4)";
                case "DiffSeconds": return "CAST(FLOOR(EXTRACT(EPOCH FROM (" + args[1] + " - " + args[0] + "))) AS int4)";
                case "Abs": return "ABS(" + args[0] + ")";
                case "Ceiling": return "CEILING(" + args[0] + ")";
                case "Floor": return "FLOOR(" + args[0] + ")";
                case "Round": return args.Count == 1 ? "ROUND(" + args[0] + ")" : "ROUND(" + args[0] + ", " + args[1] + ")";
                case "Truncate": return "TRUNC(" + args[0] + ", " + args[1] + ")";
                case "Power": return "POWER(" + args[0] + ", " + args[1] + ")";
                case "NewGuid": return "GEN_RANDOM_UUID()";
                default: throw new NotSupportedException("Function Edm." + function.Function.Name + " is not supported.");
            }
        }

        // ----- insert, update, delete -----

        private string Target(DbModificationCommandTree tree)
        {
            aliasOf[tree.Target.VariableName] = tree.Target.VariableName;
            return TableName(((DbScanExpression)tree.Target.Expression).Target);
        }

        private string Returning(DbExpression returning)
        {
            return returning == null ? "" : " RETURNING " + Projection(returning);
        }

        private string Insert(DbInsertCommandTree tree)
        {
            dml = true;
            var sql = "INSERT INTO " + Target(tree);
            if (tree.SetClauses.Count == 0)
            {
                sql += " DEFAULT VALUES";
            }
            else
            {
                var clauses = tree.SetClauses.Cast<DbSetClause>().ToList();
                sql += " (" + string.Join(", ", clauses.Select(c => Scalar(c.Property))) + ") VALUES (" + string.Join(", ", clauses.Select(c => Scalar(c.Value))) + ")";
            }
            return sql + Returning(tree.Returning);
        }

        private string Update(DbUpdateCommandTree tree)
        {
            dml = true;
            var sql = "UPDATE " + Target(tree) + " SET ";
            var clauses = tree.SetClauses.Cast<DbSetClause>().ToList();
            if (clauses.Count == 0)
            {
                // Nothing to write (only server values to read back): a no-op assignment still counts the row.
                var first = Quote(Leaves(tree.Target.VariableType)[0][0]);
                sql += first + " = " + first;
            }
            else
            {
                sql += string.Join(", ", clauses.Select(c => Scalar(c.Property) + " = " + Scalar(c.Value)));
            }
            return sql + " WHERE " + Scalar(tree.Predicate) + Returning(tree.Returning);
        }

        private string Delete(DbDeleteCommandTree tree)
        {
            dml = true;
            return "DELETE FROM " + Target(tree) + " WHERE " + Scalar(tree.Predicate);
        }
    }
}
