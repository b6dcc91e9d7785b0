using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using MongoDB.Bson.Serialization;


namespace DordaNix.Library.DataAccess.Models
{
    public class BaseModel
    {    
        /// <summary>
        /// The default id is the current UTC tick count as text, so two records made within the
        /// same tick share an id until one is assigned.
        /// </summary>
        private string _id = DateTime.UtcNow.Ticks.ToString();

        /// <summary>
        /// Note we have set Etag to public. If its protected then deserialisation using Newtonsoft was not setting the value.
        ///    Maybe we could force things (see https://stackoverflow.com/questions/4039227/net-specify-order-of-json-serialization/4041605#4041605)
        /// but since its not important we can expose its value, we will.
        /// </summary>
        public string? _etag { get; set; }

        public string? PartitionKey { get; set; }
        public string id
        {
            get
            {
                return this._id;
            }
            set
            {
                this._id = value;
            }
        }
        public string CustomerId { get; set; } = String.Empty;   // Better use String.Empty than null since we get errors in DocumentStore CreateItem if we add a null field.
        public string EmployeeCustomerId { get; set; }

        string _type = String.Empty;
        public string Type
        {
            get
            {
                return this._type;
            }
            set
            {
                this._type = value;
                // PartitionKey is built from CustomerId at the moment Type is set, so CustomerId
                // must be set first; changing CustomerId later leaves PartitionKey stale.
                this.PartitionKey = this.CustomerId + "_" + value;
            }
        }


        // Modified tracking. A major aim is to improve performance 
        // by reducing number of Sql Update queries issued.
        //
        // Implement in derived classes following the pattern used in class Picture.
        private HashSet<string>? listOfModifiedFields;
        /// <summary>
        /// Created on first access, so the set is never null for derived classes.
        /// </summary>
        protected HashSet<string> ModifiedFields
        {
            get
            {
                if (listOfModifiedFields == null)
                {
                    listOfModifiedFields = new HashSet<string>();
                }
                return listOfModifiedFields;
            }
        }

        private bool isInitialized;
        /// <summary>
        /// Until this is true, SetFieldValue changes the backing field but records nothing, so
        /// values loaded while filling a record do not count as modifications.
        /// </summary>
        protected bool IsInitialized
        {
            get
            {
                return this.isInitialized;
            }
            set
            {
                this.isInitialized = value;
            }
        }


        /// <summary>
        /// Builds a T from a row by matching property names to column names exactly; CustomerId is
        /// set before Type so PartitionKey gets the right prefix. Any property whose conversion
        /// fails is left at its default, because every exception is swallowed.
        /// </summary>
        public static T CreateFromDataRow<T>(string customerId, DataRow dr)
        {
            T model = Activator.CreateInstance<T>();

            if (model is BaseModel)
            {
                (model as BaseModel).CustomerId = customerId;
                (model as BaseModel).Type = typeof(T).Name;
            }

            PropertyInfo[] properties = typeof(T).GetProperties();

            foreach (var prop in properties)
            {
                var name = prop.Name;
                try
                {
                    var propType = prop.PropertyType;

                    if (dr.Table.Columns.Contains(name))
                    {
                        if (dr[name] != DBNull.Value)
                        {
                            if (prop.PropertyType.Name == "Boolean")
                            {
                                prop.SetValue(model, Convert.ToBoolean(dr[name]));
                            }
                            else 
                            if (prop.PropertyType.Name == "String")
                            {
                                prop.SetValue(model, Convert.ToString(dr[name]));
                            }
                            else if (propType.IsEnum)
                            {
                                // Enum columns must hold the member name as text; a numeric column
                                // fails the cast and the property keeps its default.
                                prop.SetValue(model, Enum.Parse(propType, (string)dr[name]), null);
                            }
                            else
                            {
                                prop.SetValue(model, dr[name]);
                            }
                        }
                        else
                        {
                            // A DBNull on a non-nullable value property throws here and is
                            // swallowed, so it keeps its default.
                            prop.SetValue(model, null);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            return model;
        }





        /// <summary>
        /// Column lookup uses the lowercased property name, so columns must be named in lower case.
        /// Passing in the properties array and the column map lets callers reuse them across many
        /// rows of the same reader.
        /// </summary>
        public static T CreateFromDataReader<T>(string customerId, IDataReader dr, PropertyInfo[]? properties = null, Dictionary<string, int>? mapOfColumnNamesToOrdinalPosition = null) where T : BaseModel
        {
            T model = Activator.CreateInstance<T>();

            model.CustomerId = customerId;
            model.Type = typeof(T).Name;

            if (mapOfColumnNamesToOrdinalPosition == null)
            {
                mapOfColumnNamesToOrdinalPosition = new Dictionary<string, int>();
                for (int idx = 0; idx < dr.FieldCount; ++idx)
                {
                    // Add throws on a duplicate column name, so a reader with two columns of the
                    // same name fails here.
                    mapOfColumnNamesToOrdinalPosition.Add(dr.GetName(idx), idx);
                }
            }

            if (properties == null)
            {
                properties = typeof(T).GetProperties();
            }

            foreach (var prop in properties)
            {
                var name = prop.Name.ToLowerInvariant();
                bool columnExists = mapOfColumnNamesToOrdinalPosition.ContainsKey(name);
                if (columnExists)
                {
                    try
                    {
                        if (dr[name] != DBNull.Value)
                        {
                            if (prop.PropertyType.Name == "Boolean")
                            {
                                prop.SetValue(model, Convert.ToBoolean(dr[name]));
                            }
                            else if (prop.PropertyType.Name == "String")
                            {
                                // Empty or whitespace-only strings are stored as null, unlike
                                // CreateFromDataRow, which keeps them.
                                if (string.IsNullOrWhiteSpace(Convert.ToString(dr[name])) == false)
                                {
                                    prop.SetValue(model, Convert.ToString(dr[name]));
                                }
                                else
                                {
                                    prop.SetValue(model, null);
                                }
                            }
                            else
                            {
                                prop.SetValue(model, dr[name]);
                            }
                        }
                        else
                        {
                            prop.SetValue(model, null);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return model;
        }










        //Note this is introduced for handling models derived from BaseModel. Notice the models may set properties that do
        //no exist in the T Type structure. For example UploadedPath property do not exist in Picture.
        public static async Task<List<T>> CreateFromDataTable<T>(string customerId, DataTable dt, bool isPicturesTable = false)
        {
            List<T> models = new List<T>();
            foreach (DataRow dr in dt.Rows)
            {
                // Rows are filled one after another and each picture upload is awaited before the
                // next row, so a table of n pictures makes n sequential uploads.
                T model = BaseModel.CreateFromDataRow<T>(customerId, dr);

                if (isPicturesTable)
                {
                    Picture? picture = model as Picture;
                    if (picture != null)
                    {
                        //Check if we have a local path for the image and upload it to Blob store.
                        if (string.IsNullOrWhiteSpace(picture.UploadedPath))
                        {
                            // A row without a LocalPath column throws here rather than skipping
                            // the upload.
                            if (dr["LocalPath"] != null && dr["LocalPath"] == DBNull.Value == false)
                            {
                                string? localPath = dr["LocalPath"] as string;
                                if (string.IsNullOrWhiteSpace(localPath) == false)
                                {
                                    // A value that already starts with "http" is taken as an
                                    // uploaded address and copied as it is; only an existing local
                                    // file is uploaded.
                                    if (localPath.StartsWith("http"))
                                    {
                                        picture.UploadedPath = localPath;
                                    }
                                    else
                                    {
                                        if (File.Exists(localPath))
                                        {
                                            string azureStorageConnectionString = "DefaultEndpointsProtocol=https;AccountName=<storage-account-name>;AccountKey=<storage-account-key>;EndpointSuffix=core.windows.net";
                                            using (Stream inputStream = File.OpenRead(localPath))
                                            {
                                                var fileName = Path.GetFileName(localPath);
                                                var fileUrl = await UtilsType.SavePictureInBlobStorage(customerId, azureStorageConnectionString, inputStream, fileName).ConfigureAwait(false);
                                                // When the upload returns null, UploadedPath stays
                                                // empty and the row is still added.
                                                if (fileUrl != null)
                                                {
                                                    picture.UploadedPath = fileUrl;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                models.Add(model);
            }

            return models;

        }




        // Verify if 2 models are indentical by comparing all fields:
        public static bool AreSame<T>(T model1, T model2, List<string>? propertiesToIgnore = null) where T : BaseModel
        {
            bool isSame = true;
            PropertyInfo[] properties = typeof(T).GetProperties();
            foreach (PropertyInfo prop in properties)
            {
                var name = prop.Name;
                // The comparison is case-sensitive, so the "id" property is not skipped here and
                // takes part in the comparison.
                if (name.Equals("Id"))
                {
                    continue;
                }

                if (propertiesToIgnore != null)
                {
                    if (propertiesToIgnore.Contains(name))
                    {
                        continue;
                    }
                }

                var value1 = prop.GetValue(model1);
                var value2 = prop.GetValue(model2);

                if (value1 == null && value2 == null)
                {
                    continue;
                }

                if (value1 == null || value2 == null)
                {
                    isSame = false;
                    break;
                }

                // Equals on reference types such as lists compares references, so two records with
                // equal but separate collections count as different.
                if (value1.Equals(value2) == false)
                {
                    isSame = false;
                    break;
                }
            }

            return isSame;
        }

        // Will update model1 with fields from model2 and return true if the model1 was modified:
        public static bool UpdateModel<T>(T targetModel, T srcModel, List<string>? propertiesToIgnore = null) where T : BaseModel
        {
            bool isModelModified = false;
            PropertyInfo[] properties = typeof(T).GetProperties();
            foreach (PropertyInfo prop in properties)
            {
                var name = prop.Name;
                // Unlike AreSame, this skip matches the lower-case "id", so ids and ETags of the
                // target are always kept.
                if (name.Equals("id") || name.Equals("_etag"))          // don't copy the Id and ETag
                {
                    continue;
                }

                if (propertiesToIgnore != null)
                {
                    if (propertiesToIgnore.Contains(name))
                    {
                        continue;
                    }
                }


                var targetModelValue = prop.GetValue(targetModel);
                var srcModelValue = prop.GetValue(srcModel);

                if (targetModelValue == null && srcModelValue == null)
                {
                    continue;
                }

                // A null on either side counts as a change, so a null source value overwrites a
                // set target value.
                if (targetModelValue == null || srcModelValue == null)
                {
                    prop.SetValue(targetModel, srcModelValue);
                    isModelModified = true;
                    continue;
                }

                else if (targetModelValue.Equals(srcModelValue) == false)
                {
                    prop.SetValue(targetModel, srcModelValue);
                    isModelModified = true;
                }
            }

            return isModelModified;
        }




        /// <summary>
        /// The class maps 002, 003 and UiHost register at start, before any model is read or written.
        /// </summary>
        public static void RegisterClassMaps()
        {
            Assembly? assembly = Assembly.GetAssembly(typeof(BaseModel));
            if (assembly == null) return;

            foreach (Type type in assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(BaseModel))))
            {
                var map = new BsonClassMap(type);
                map.AutoMap();
                map.SetIgnoreExtraElements(true);
                if (type.Name == "ActivityLog")
                {
                    map.UnmapField("InputData");
                }
                else if (type.Name == "PaymentPolicy")
                {
                    map.UnmapProperty("AdditionalProperties");
                }

                var propertyInfos = type.GetProperties();
                foreach (PropertyInfo propInfo in propertyInfos)
                {
                    var attrs = propInfo.GetCustomAttributes();
                    foreach (var attr in attrs)
                    {
                        if (attr.GetType() == typeof(Newtonsoft.Json.JsonIgnoreAttribute) || attr.GetType() == typeof(System.Text.Json.Serialization.JsonIgnoreAttribute))
                        {
                            map.UnmapProperty(propInfo.Name);
                        }
                    }
                }

                BsonClassMap.RegisterClassMap(map);
            }
        }


        #region Modified tracking -see BaseModel

        // Virtual implementation; refined in derived classes:
        public virtual bool IsModified()
        {
            return this.ModifiedFields.Count > 0;
        }



        // set the new value of the field and record it as modified
        protected void SetFieldValue<T>(Expression<Func<T>> expression, ref T field, T value)
        {
            string propName = GetPropertyName(expression);
            // Fails when the expression names a field or a property not found on this instance.
            if (TypeDescriptor.GetProperties(this)[propName] == null)
            {
                throw new Exception("Invalid property name: " + propName);
            }

            // A null field is always treated as changed, even when the new value is also null.
            if (ReferenceEquals(field, null) || !field.Equals(value))
            {
                field = value;
                this.AddToModifiedFields(propName);
            }
        }

        // use the expression to get the property name
        private static string GetPropertyName<T>(Expression<Func<T>> expression)
        {
            // Only a plain member access such as () => Name works; any other expression body makes
            // the cast null and throws.
            return (expression.Body as MemberExpression).Member.Name;
        }


        // add to collection of modified fields
        private HashSet<string> AddToModifiedFields(string modifiedField)
        {
            // we only want the first time the field was modified
            // we skip adding it after the model is initialised
            if (this.IsInitialized && !this.ModifiedFields.Contains(modifiedField))
            {
                this.ModifiedFields.Add(modifiedField);
            }
            return this.ModifiedFields;
        }


        #endregion
    }
}
