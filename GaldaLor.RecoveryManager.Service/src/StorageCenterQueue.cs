/*
 * Contract with one parameterless void method, ProcessWorkItems, for implementers to supply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using Newtonsoft.Json;
using GaldaLor.RecoveryManager.Data.Config;
using GaldaLor.RecoveryManager.Util;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.IO;
using GaldaLor.RecoveryManager.Data.Service;
using Newtonsoft.Json.Linq;
using GaldaLor.RecoveryManager.Log;

namespace GaldaLor.RecoveryManager.Service
{
    public interface IStorageCenterQueue
    {
        IList<RecoveryQueueWorkItem> GetWorkItems();
        RecoveryQueueWorkItem GetWorkItem( string id );
        bool SaveWorkItem( RecoveryQueueWorkItem item );
        bool DetectRecoveryQueue();
        bool CreateRecoveryQueue();
    }

    public class StorageCenterQueue : IStorageCenterQueue
    {
        /// <summary>
        /// Sent as qid on every request, so every instance of this class addresses the same queue.
        /// </summary>
        private const string RECOVERY_QUEUE_ID = "3f90fe92-b72b-40e9-89e5-ddb681a9dfcc";
        /// <summary>
        /// Only StorageCenterUrl is read from it, as the scheme, host and port of every request.
        /// </summary>
        private ServiceConfiguration Config;
        
        public StorageCenterQueue(ServiceConfiguration config)
        {
            Config = config;
        }
        
        /// <summary>
        /// Runs once, before the class is first used, and replaces the ServicePointManager callback
        /// for the whole process, so it affects every HttpWebRequest-based call in the application,
        /// not just this class.
        /// </summary>
        static StorageCenterQueue()
        {
            // Accepts a server certificate only when the platform's own checks reported no SSL
            // policy errors at all; any name mismatch, chain problem or missing certificate fails
            // the connection, which then surfaces here as a WebException.
            ServicePointManager.ServerCertificateValidationCallback = ( sender, certificate, chain, errors ) => {
                return errors == SslPolicyErrors.None;
            };
        }

        #region Queue Management Methods

        /// <summary>
        /// Returns true when the service answers op=get without an error flag; the returned value
        /// itself is ignored. It returns false when the request fails, the reply cannot be
        /// deserialized, or the reply deserializes to null.
        /// </summary>
        public bool DetectRecoveryQueue()
        {
            String json;

            UriBuilder uri = new UriBuilder( Config.StorageCenterUrl );
            // Setting Path replaces any path in the configured URL, and setting Query replaces any
            // query, so only scheme, host and port survive from the configuration.
            uri.Path = "/rest/queue.aspx";
            StringBuilder sb = new StringBuilder();
            sb.Append( "fmt=json&" );
            sb.Append( "op=get&" );
            sb.AppendFormat( "qid={0}", RECOVERY_QUEUE_ID );
            uri.Query = sb.ToString();

            WebClient webClient = new WebClient();

            this.Log().Debug( "getting queue {0}", uri.Uri.ToString() );
            try
            {
                // A non-2xx status, a connection failure or a rejected certificate raises
                // WebException. Other exception types are not caught here.
                json = webClient.DownloadString( uri.Uri );
            }
            catch( WebException )
            {
                this.Log().Error( "WebException detecting recovery queue" );
                return false;
            }
            this.Log().Debug( () => "received " + json );

            ServiceResponse<Object> response;
            try
            {
                response = JsonConvert.DeserializeObject<ServiceResponse<Object>>( json );
            }
            catch( Exception ex )
            {
                this.Log().Error( "exception deserializing service response {0}", ex.ToString() );
                return false;
            }
            // A JSON body of null deserializes to a null response, so it is treated the same as an
            // explicit error reply.
            if( response == null || response.Error )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends a fixed name and operation type along with the fixed qid. Whether creating an
        /// existing queue fails is decided by the service; this method just reports its error flag.
        /// </summary>
        public bool CreateRecoveryQueue()
        {
            String json;

            this.Log().Debug( "creating recovery queue" );
            
            UriBuilder uri = new UriBuilder( Config.StorageCenterUrl );
            uri.Path = "/rest/queue.aspx";
            StringBuilder sb = new StringBuilder();
            sb.Append( "fmt=json&" );
            sb.Append( "op=create&" );
            sb.AppendFormat( "qid={0}&", RECOVERY_QUEUE_ID );
            sb.AppendFormat( "name={0}&", "GaldaLorRecoveryQueue" );
            sb.AppendFormat( "operation={0}", "recovery" );
            uri.Query = sb.ToString();

            WebClient webClient = new WebClient();
            
            this.Log().Debug( "calling recovery queue method: {0}", uri.Uri );
            try
            {
                json = webClient.DownloadString( uri.Uri );
            }
            catch( WebException )
            {
                this.Log().Error( "WebException creating recovery queue" );
                return false;
            }
            this.Log().Debug( () => "received " + json );

            ServiceResponse<Object> response;
            try
            {
                response = JsonConvert.DeserializeObject<ServiceResponse<Object>>( json );
            }
            catch( Exception ex )
            {
                this.Log().Error( "exception deserializing service response {0}", ex.ToString() );
                return false;
            }
            if( response == null || response.Error )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Not part of IStorageCenterQueue, so it is only reachable through the concrete type.
        /// </summary>
        public bool DeleteRecoveryQueue()
        {
            String json;

            this.Log().Debug( "deleting recovery queue" );

            UriBuilder uri = new UriBuilder( Config.StorageCenterUrl );
            uri.Path = "/rest/queue.aspx";
            StringBuilder sb = new StringBuilder();
            sb.Append( "fmt=json&" );
            sb.Append( "op=delete&" );
            sb.AppendFormat( "qid={0}", RECOVERY_QUEUE_ID );
            uri.Query = sb.ToString();

            WebClient webClient = new WebClient();

            this.Log().Debug( "calling recovery queue method: {0}", uri.Uri );
            try
            {
                json = webClient.DownloadString( uri.Uri );
            }
            catch( WebException )
            {
                this.Log().Error( "WebException deleting recovery queue" );
                return false;
            }
            this.Log().Debug( () => "received " + json );

            ServiceResponse<Object> response;
            try
            {
                response = JsonConvert.DeserializeObject<ServiceResponse<Object>>( json );
            }
            catch( Exception ex )
            {
                this.Log().Error( "exception deserializing service response {0}", ex.ToString() );
                return false;
            }
            if( response == null || response.Error )
            {
                return false;
            }

            return true;
        }

        #endregion

        #region Work Item Methods

        /// <summary>
        /// Returns null on a web failure, an error reply or a null response. A successful reply
        /// yields response.Value, which may be empty or null if the service sent no list. Unlike
        /// the bool methods, a malformed reply is not caught: the deserialization exception reaches
        /// the caller.
        /// </summary>
        public IList<RecoveryQueueWorkItem> GetWorkItems()
        {
            UriBuilder uri = new UriBuilder( Config.StorageCenterUrl );
            uri.Path = "/rest/queue.aspx";
            StringBuilder sb = new StringBuilder();
            sb.Append( "fmt=json&" );
            sb.Append( "op=getqitems&" );
            sb.AppendFormat( "qid={0}", RECOVERY_QUEUE_ID );
            uri.Query = sb.ToString();

            WebClient webClient = new WebClient();

            this.Log().Debug( "getting work items from {0}", uri.Uri.ToString() );
            String json = String.Empty;
            try
            {
                json = webClient.DownloadString( uri.Uri );
            }
            catch( WebException )
            {
                this.Log().Error( "Error getting work items" );
                return null;
            }
            this.Log().Debug( () => "received " + json );

            // Deserialization is outside any try block, so bad JSON throws from here.
            ServiceResponse<List<RecoveryQueueWorkItem>> response = JsonConvert.DeserializeObject<ServiceResponse<List<RecoveryQueueWorkItem>>>( json );
            if( response == null || response.Error )
            {
                return null;
            }

            return response.Value;
        }

        /// <summary>
        /// Fetches one item by id. Failures map to null the same way as in GetWorkItems, and bad
        /// JSON likewise throws to the caller.
        /// </summary>
        public RecoveryQueueWorkItem GetWorkItem( String id )
        {
            UriBuilder uri = new UriBuilder( Config.StorageCenterUrl );
            uri.Path = "/rest/queue.aspx";
            StringBuilder sb = new StringBuilder();
            sb.Append( "fmt=json&" );
            sb.Append( "op=getqitem&" );
            sb.AppendFormat( "qid={0}&", RECOVERY_QUEUE_ID );
            sb.AppendFormat( "itemID={0}&", id );
            uri.Query = sb.ToString();

            WebClient webClient = new WebClient();

            this.Log().Debug( "getting work item {0} from {1}", id, uri.Uri.ToString() );
            String json = String.Empty;
            try
            {
                json = webClient.DownloadString( uri.Uri );
            }
            catch( WebException )
            {
                this.Log().Error( "Error getting work items" );
                return null;
            }
            this.Log().Debug( () => "received " + json );

            ServiceResponse<RecoveryQueueWorkItem> response = JsonConvert.DeserializeObject<ServiceResponse<RecoveryQueueWorkItem>>( json );
            if( response == null || response.Error )
            {
                return null;
            }

            return response.Value;
        }

        /// <summary>
        /// Sends every field of the item as query parameters on a GET with op=updateqitem. The
        /// result is true only when the service replies without an error flag.
        /// </summary>
        public bool SaveWorkItem( RecoveryQueueWorkItem item )
        {
            // A null item throws NullReferenceException here, before any request is sent.
            this.Log().Debug( "saving work item {0}", item.Id );

            UriBuilder uri = new UriBuilder( Config.StorageCenterUrl );
            uri.Path = "/rest/queue.aspx";
            StringBuilder sb = new StringBuilder();
            sb.Append( "fmt=json&" );
            sb.Append( "op=updateqitem&" );
            sb.AppendFormat( "qid={0}&", RECOVERY_QUEUE_ID );
            sb.AppendFormat( "itemID={0}&", item.Id );
            // These values are written with their default ToString formatting, so timestamps use
            // the current culture's format. Unlike the blob, they are not individually escaped.
            sb.AppendFormat( "Operation={0}&", item.Operation );
            sb.AppendFormat( "CreateTimeStamp={0}&", item.CreateTimestamp );
            sb.AppendFormat( "LockTimeStamp={0}&", item.LockTimestamp );
            sb.AppendFormat( "LockServerID={0}&", item.LockServerId );
            sb.AppendFormat( "ErrorCode={0}&", item.ErrorCode );
            sb.AppendFormat( "RetryTimeStamp={0}&", item.RetryTimestamp );
            // The blob is escaped, so an '&', '=' or '+' inside it stays part of its value.
            sb.AppendFormat( "ItemBlob={0}&", Uri.EscapeDataString( item.DataBlob ) );
            sb.AppendFormat( "Version={0}", item.Version );
            uri.Query = sb.ToString();

            WebClient webClient = new WebClient();


            this.Log().Debug( "saving to: {0}", uri.Uri );
            String json = String.Empty;
            try
            {
                json = webClient.DownloadString( uri.Uri );
            }
            catch( WebException )
            {
                this.Log().Error( "Error saving work item" );
                return false;
            }
            this.Log().Debug( () => "received " + json );

            ServiceResponse<Object> response;
            try
            {
                response = JsonConvert.DeserializeObject<ServiceResponse<Object>>( json );
            }
            catch( Exception ex )
            {
                this.Log().Error( "exception deserializing service response {0}", ex.ToString() );
                return false;
            }
            // An error reply from the service, for example over the Version value, surfaces only
            // as false; the response's details are not logged or returned.
            if( response == null || response.Error )
            {
                return false;
            }

            return true;
        }

        #endregion
    }
}
