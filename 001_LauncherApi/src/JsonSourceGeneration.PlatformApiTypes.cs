using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
namespace Launcher.Api;

    internal partial class PlatformApiJsonContext: JsonSerializerContext, IJsonTypeInfoResolver
    {
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::ServerHistoryPointDto> ServerHistoryPointDto
        {
            // The type info is resolved once through Options and then cached in the field. If two
            // threads race on the first access, both resolve and the later write wins. Both get a
            // contract for the same options, so callers see no difference.
            get => _ServerHistoryPointDto ?? (_ServerHistoryPointDto = (JsonTypeInfo<global::ServerHistoryPointDto>)Options.GetTypeInfo(typeof(global::ServerHistoryPointDto)));
        }

        private JsonTypeInfo<global::ServerHistoryPointDto> Create_ServerHistoryPointDto(JsonSerializerOptions options)
        {
            // When the options carry a runtime converter for this type, that converter's type info
            // is used as is. The object metadata below and the SerializeHandler are then skipped
            // entirely, so changes here have no effect for such options.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::ServerHistoryPointDto>(options, out JsonTypeInfo<global::ServerHistoryPointDto> jsonTypeInfo))
            {
                JsonObjectInfoValues<global::ServerHistoryPointDto> objectInfo = new JsonObjectInfoValues<global::ServerHistoryPointDto>
                {
                    // With no parameterless creator, reading always goes through the four-argument
                    // constructor. Every member is supplied there rather than set afterwards.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::ServerHistoryPointDto(((global::System.DateTimeOffset)args[0]), ((int)args[1]), ((int)args[2]), ((bool)args[3])),
                    PropertyMetadataInitializer = _ => ServerHistoryPointDtoPropInit(options),
                    ConstructorParameterMetadataInitializer = ServerHistoryPointDtoCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::ServerHistoryPointDto).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, types: [typeof(global::System.DateTimeOffset), typeof(int), typeof(int), typeof(bool)], modifiers: null),
                    SerializeHandler = ServerHistoryPointDtoSerializeHandler
                };
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::ServerHistoryPointDto>(options, objectInfo);
                // A null NumberHandling lets the options' own setting apply to this type.
                jsonTypeInfo.NumberHandling = null;
            }
            // The originating resolver is recorded on both paths, including when a runtime
            // converter supplied the type info.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private static JsonPropertyInfo[] ServerHistoryPointDtoPropInit(JsonSerializerOptions options)
        {
            // The array length must equal the number of property entries filled below. A member
            // added to the record needs both a new slot and a new entry.
            JsonPropertyInfo[] properties = new JsonPropertyInfo[4];

            JsonPropertyInfoValues<global::System.DateTimeOffset> info0 = new JsonPropertyInfoValues<global::System.DateTimeOffset>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ServerHistoryPointDto),
                Converter = null,
                Getter = static obj => ((global::ServerHistoryPointDto)obj).At,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "At",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ServerHistoryPointDto).GetProperty("At", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(global::System.DateTimeOffset), types: global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            // The contract is built against the same options that will serialize with it, so any
            // converter registered there for DateTimeOffset is picked up.
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
            JsonPropertyInfoValues<int> info1 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ServerHistoryPointDto),
                Converter = null,
                Getter = static obj => ((global::ServerHistoryPointDto)obj).Players,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Players",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ServerHistoryPointDto).GetProperty("Players", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(int), types: global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);
            JsonPropertyInfoValues<int> info2 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ServerHistoryPointDto),
                Converter = null,
                Getter = static obj => ((global::ServerHistoryPointDto)obj).MaxPlayers,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "MaxPlayers",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ServerHistoryPointDto).GetProperty("MaxPlayers", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(int), types: global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);
            JsonPropertyInfoValues<bool> info3 = new JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ServerHistoryPointDto),
                Converter = null,
                Getter = static obj => ((global::ServerHistoryPointDto)obj).Online,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Online",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ServerHistoryPointDto).GetProperty("Online", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(bool), types: global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            properties[3] = JsonMetadataServices.CreatePropertyInfo(options, info3);

            // Entries are stored at indexes 0 to 3. An unfilled slot would leave a null in the
            // array handed back to the serializer.
            return properties;
        }

        /// <summary>
        /// This handler writes the object directly without consulting the per-property metadata, so
        /// it must stay consistent with ServerHistoryPointDtoPropInit. The PropName_ fields supply
        /// the key names and must match the names used when reading.
        /// </summary>
        private void ServerHistoryPointDtoSerializeHandler(Utf8JsonWriter writer, global::ServerHistoryPointDto? value)
        {
            if (value is null)
            {
                // A null reference is written as a JSON null, not as an empty object.
                writer.WriteNullValue();
                return;
            }

            // Keys are always written in this fixed order. Reading matches by name, so the order
            // matters only to consumers comparing raw text.
            writer.WriteStartObject();

            // Utf8JsonWriter writes a DateTimeOffset as an ISO 8601 string that keeps its offset,
            // so the original offset comes back on read.
            writer.WriteString(PropName_at, value.At);
            writer.WriteNumber(PropName_players, value.Players);
            writer.WriteNumber(PropName_maxPlayers, value.MaxPlayers);
            writer.WriteBoolean(PropName_online, value.Online);

            writer.WriteEndObject();
        }

        /// <summary>
        /// The parameter descriptions are built fresh on each call. The serializer asks for them
        /// only while building the contract.
        /// </summary>
        private static JsonParameterInfoValues[] ServerHistoryPointDtoCtorParamInit() => new JsonParameterInfoValues[]
        {
            new JsonParameterInfoValues
            {
                // The parameter name is how JSON keys are matched to constructor arguments, so it
                // must stay in step with PropertyName. A key absent from the input leaves the
                // argument at its default, for example Players 0 or Online false. The exception is
                // when the options require constructor parameters, in which case reading fails.
                Name = "At",
                ParameterType = typeof(global::System.DateTimeOffset),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new JsonParameterInfoValues
            {
                Name = "Players",
                ParameterType = typeof(int),
                Position = 1,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new JsonParameterInfoValues
            {
                Name = "MaxPlayers",
                ParameterType = typeof(int),
                Position = 2,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new JsonParameterInfoValues
            {
                Name = "Online",
                ParameterType = typeof(bool),
                Position = 3,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            }
        };
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::ServerHistoryWindowDto> ServerHistoryWindowDto
        {
            // This is cached lazily in the same way as ServerHistoryPointDto above.
            get => _ServerHistoryWindowDto ?? (_ServerHistoryWindowDto = (JsonTypeInfo<global::ServerHistoryWindowDto>)Options.GetTypeInfo(typeof(global::ServerHistoryWindowDto)));
        }

        /// <summary>
        /// This follows the same pattern as Create_ServerHistoryPointDto, with a runtime converter
        /// taking precedence over the metadata below.
        /// </summary>
        private JsonTypeInfo<global::ServerHistoryWindowDto> Create_ServerHistoryWindowDto(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::ServerHistoryWindowDto>(options, out JsonTypeInfo<global::ServerHistoryWindowDto> jsonTypeInfo))
            {
                JsonObjectInfoValues<global::ServerHistoryWindowDto> objectInfo = new JsonObjectInfoValues<global::ServerHistoryWindowDto>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::ServerHistoryWindowDto(((int)args[0]), ((global::System.Nullable<double>)args[1]), ((global::System.Nullable<double>)args[2]), ((global::System.Nullable<int>)args[3]), ((global::System.Nullable<global::System.DateTimeOffset>)args[4]), ((global::System.Nullable<int>)args[5])),
                    PropertyMetadataInitializer = _ => ServerHistoryWindowDtoPropInit(options),
                    ConstructorParameterMetadataInitializer = ServerHistoryWindowDtoCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::ServerHistoryWindowDto).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, types: [typeof(int), typeof(global::System.Nullable<double>), typeof(global::System.Nullable<double>), typeof(global::System.Nullable<int>), typeof(global::System.Nullable<global::System.DateTimeOffset>), typeof(global::System.Nullable<int>)], modifiers: null),
                    SerializeHandler = ServerHistoryWindowDtoSerializeHandler
                };
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::ServerHistoryWindowDto>(options, objectInfo);
                // A null NumberHandling means the options' setting also governs the nullable
                // numeric members.
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private static JsonPropertyInfo[] ServerHistoryWindowDtoPropInit(JsonSerializerOptions options)
        {
            // There are six slots, one for each constructor parameter of ServerHistoryWindowDto,
            // and the count must be kept in step with them.
            JsonPropertyInfo[] properties = new JsonPropertyInfo[6];

            JsonPropertyInfoValues<int> info0 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ServerHistoryWindowDto),
                Converter = null,
                Getter = static obj => ((global::ServerHistoryWindowDto)obj).SampleCount,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "SampleCount",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ServerHistoryWindowDto).GetProperty("SampleCount", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(int), types: global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
            // Nullable<double> lets an average or availability be absent, for example when there
            // were no samples, rather than forcing a value such as zero.
            JsonPropertyInfoValues<global::System.Nullable<double>> info1 = new JsonPropertyInfoValues<global::System.Nullable<double>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ServerHistoryWindowDto),
                Converter = null,
                Getter = static obj => ((global::ServerHistoryWindowDto)obj).AvailabilityPercent,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "AvailabilityPercent",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ServerHistoryWindowDto).GetProperty("AvailabilityPercent", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(global::System.Nullable<double>), types: global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);
            JsonPropertyInfoValues<global::System.Nullable<double>> info2 = new JsonPropertyInfoValues<global::System.Nullable<double>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ServerHistoryWindowDto),
                Converter = null,
                Getter = static obj => ((global::ServerHistoryWindowDto)obj).AveragePlayers,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "AveragePlayers",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ServerHistoryWindowDto).GetProperty("AveragePlayers", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(global::System.Nullable<double>), types: global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);
            JsonPropertyInfoValues<global::System.Nullable<int>> info3 = new JsonPropertyInfoValues<global::System.Nullable<int>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ServerHistoryWindowDto),
                Converter = null,
                Getter = static obj => ((global::ServerHistoryWindowDto)obj).PeakPlayers,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "PeakPlayers",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ServerHistoryWindowDto).GetProperty("PeakPlayers", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(global::System.Nullable<int>), types: global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            properties[3] = JsonMetadataServices.CreatePropertyInfo(options, info3);
            // PeakAt is nullable alongside PeakPlayers. The two are written independently, so
            // either one can appear without the other.
            JsonPropertyInfoValues<global::System.Nullable<global::System.DateTimeOffset>> info4 = new JsonPropertyInfoValues<global::System.Nullable<global::System.DateTimeOffset>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ServerHistoryWindowDto),
                Converter = null,
                Getter = static obj => ((global::ServerHistoryWindowDto)obj).PeakAt,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "PeakAt",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ServerHistoryWindowDto).GetProperty("PeakAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(global::System.Nullable<global::System.DateTimeOffset>), types: global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            properties[4] = JsonMetadataServices.CreatePropertyInfo(options, info4);
            JsonPropertyInfoValues<global::System.Nullable<int>> info5 = new JsonPropertyInfoValues<global::System.Nullable<int>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ServerHistoryWindowDto),
                Converter = null,
                Getter = static obj => ((global::ServerHistoryWindowDto)obj).BusiestHourUtc,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "BusiestHourUtc",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ServerHistoryWindowDto).GetProperty("BusiestHourUtc", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(global::System.Nullable<int>), types: global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            properties[5] = JsonMetadataServices.CreatePropertyInfo(options, info5);

            // All six slots are filled at indexes 0 to 5.
            return properties;
        }

        /// <summary>
        /// This fast-path writer skips the property metadata, just like the point handler, so it
        /// must be kept in step with ServerHistoryWindowDtoPropInit by hand.
        /// </summary>
        private void ServerHistoryWindowDtoSerializeHandler(Utf8JsonWriter writer, global::ServerHistoryWindowDto? value)
        {
            if (value is null)
            {
                // As with the point, a null window becomes a JSON null rather than an empty
                // object.
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            // SampleCount is always written, including when it is zero.
            writer.WriteNumber(PropName_sampleCount, value.SampleCount);
            // Each nullable member is written only when it has a value. A null member leaves the
            // key out of the object instead of writing a JSON null. On reading, a missing key
            // gives the matching constructor parameter its default, which is null for these
            // Nullable<T> types, so a null survives a round trip either way. For example, a window
            // with SampleCount 0 and every other member null serializes to an object that holds
            // only the sample count.
            if (value.AvailabilityPercent is { } availabilityPercent)
            {
                writer.WritePropertyName(PropName_availabilityPercent);
                // The value goes through the NullableDouble contract rather than a direct
                // WriteNumber, so converters and number handling from the options still apply.
                // Under default options, a NaN or infinite double cannot be written as a plain
                // JSON number and makes serialization throw.
                JsonSerializer.Serialize(writer, availabilityPercent, NullableDouble);
            }
            if (value.AveragePlayers is { } averagePlayers)
            {
                writer.WritePropertyName(PropName_averagePlayers);
                JsonSerializer.Serialize(writer, averagePlayers, NullableDouble);
            }
            if (value.PeakPlayers is { } peakPlayers)
            {
                writer.WritePropertyName(PropName_peakPlayers);
                JsonSerializer.Serialize(writer, peakPlayers, NullableInt32);
            }
            if (value.PeakAt is { } peakAt)
            {
                writer.WritePropertyName(PropName_peakAt);
                // The offset is kept here in the same way as At in the point handler.
                JsonSerializer.Serialize(writer, peakAt, NullableDateTimeOffset);
            }
            if (value.BusiestHourUtc is { } busiestHourUtc)
            {
                writer.WritePropertyName(PropName_busiestHourUtc);
                // BusiestHourUtc is passed through as any int. No range check on the hour happens
                // here.
                JsonSerializer.Serialize(writer, busiestHourUtc, NullableInt32);
            }

            writer.WriteEndObject();
        }

        private static JsonParameterInfoValues[] ServerHistoryWindowDtoCtorParamInit() => new JsonParameterInfoValues[]
        {
            new JsonParameterInfoValues
            {
                // SampleCount is the only parameter marked non-nullable. A JSON null for it cannot
                // become an int and fails the read, while the other five accept null.
                Name = "SampleCount",
                ParameterType = typeof(int),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new JsonParameterInfoValues
            {
                Name = "AvailabilityPercent",
                ParameterType = typeof(global::System.Nullable<double>),
                Position = 1,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = true,
            },
            new JsonParameterInfoValues
            {
                Name = "AveragePlayers",
                ParameterType = typeof(global::System.Nullable<double>),
                Position = 2,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = true,
            },
            new JsonParameterInfoValues
            {
                Name = "PeakPlayers",
                ParameterType = typeof(global::System.Nullable<int>),
                Position = 3,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = true,
            },
            new JsonParameterInfoValues
            {
                Name = "PeakAt",
                ParameterType = typeof(global::System.Nullable<global::System.DateTimeOffset>),
                Position = 4,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = true,
            },
            new JsonParameterInfoValues
            {
                Name = "BusiestHourUtc",
                ParameterType = typeof(global::System.Nullable<int>),
                Position = 5,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = true,
            }
        };
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::ServerHourlyProfileDto> ServerHourlyProfileDto
        {
            // This is cached lazily in the same way as the other contracts in this class.
            get => _ServerHourlyProfileDto ?? (_ServerHourlyProfileDto = (JsonTypeInfo<global::ServerHourlyProfileDto>)Options.GetTypeInfo(typeof(global::ServerHourlyProfileDto)));
        }
    }
