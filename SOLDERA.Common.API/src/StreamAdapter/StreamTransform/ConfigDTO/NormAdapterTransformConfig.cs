/*
 * Provides a default adapter transform configuration as a static property, with no instance data.
 * Each read builds a new AdapterTransformConfig whose DocumentConfig holds two parallelism
 * settings and a mapping section. That section names a route mapping and a type mapping, and lists
 * source element names paired with adapter names. The list pairs eight distinct source names with
 * adapters: "xml", "applicationdata", "application" and "used" get their own adapters, and the
 * other four share SkipElementAndInnerAdapter. Nothing is cached or shared between reads.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Helpers;
using System.Xml.Serialization;
using Microsoft.CSharp.RuntimeBinder;
using Binder = Microsoft.CSharp.RuntimeBinder.Binder;

using SOLDERA.Common.API.StreamAdapter.AdapterTransform.ConfigDTO;
using torsatra.Common.Model;
namespace SOLDERA.Common.API.StreamAdapter.StreamTransform.ConfigDTO {
    /// <summary>
    /// Callers reach the configuration through the type name rather than through an instance.
    /// Because every read returns new objects, a caller may change the Names list or the
    /// parallelism strings on its copy, and later reads still get the defaults. To change a default
    /// for every caller, edit the initializer below.
    /// </summary>
    [Serializable]
    public class NormAdapterTransformConfig {
        /// <summary>
        /// The default configuration, built anew on each read: unlimited parallelism ("Auto"), but
        /// "1", meaning serial processing, when the database is SQL Express.
        /// </summary>
        public static AdapterTransformConfig NormDocAdapterTransformConfig_General => new AdapterTransformConfig()
        {
            DocumentConfig = new DocAdapterTransformConfig
            {
                TransParallelOptions = "Auto",
                TransParallelOptions_EXPRESS = "1",

                Mapping = new DocAdapterConfig
                {
                    Routes = "NormAdapterMapByRoute",
                    Types = "NormAdapterMapByType",

                    Names =
                        new List<NameAdapterConfig>
                        {
                            new NameAdapterConfig {
                                // Source names must be unique, because ToOptDictionary turns this
                                // list into a dictionary. Elements mapped to
                                // SkipElementAndInnerAdapter are dropped together with their
                                // content.
                                Source = "xml",
                                Adapter = "NormDocumentAdapter"
                            },
                            new NameAdapterConfig {
                                Source = "applicationdata",
                                Adapter = "NormAppdataAdapter"
                            },
                            new NameAdapterConfig {
                                Source = "filedata",
                                Adapter = "SkipElementAndInnerAdapter"
                            },
                            new NameAdapterConfig {
                                Source = "storedfiles",
                                Adapter = "SkipElementAndInnerAdapter"
                            },
                            new NameAdapterConfig {
                                Source = "partialapp",
                                Adapter = "SkipElementAndInnerAdapter"
                            },
                            new NameAdapterConfig {
                                Source = "recogconfig",
                                Adapter = "SkipElementAndInnerAdapter"
                            },
                            new NameAdapterConfig {
                                Source = "application",
                                Adapter = "NormApplicationAdapter"
                            },
                            new NameAdapterConfig {
                                Source = "used",
                                Adapter = "NormUsedAdapter"
                            }
                        }
                    }
                }
        };
    }
}
