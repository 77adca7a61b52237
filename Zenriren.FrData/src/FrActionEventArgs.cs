using System;

namespace Zenriren.FrData {
    /// <summary>
    /// Carries one insert/update/delete notification; handlers can set Cancel and CancelMessage.
    /// </summary>
    public class FrActionEventArgs {
        
        /// <summary>
        /// Get or set Action
        /// </summary>
        public FrAction Action { get; set; }
        
        /// <summary>
        /// Get or set Stage
        /// </summary>
        public FrActionStage Stage { get; set; }

        /// <summary>
        /// Get or set rowOrg
        /// </summary>
        public FrRow rowOrg { get; set; }

        /// <summary>
        /// Get or set rowChanges
        /// </summary>
        public FrRow rowChanges { get; set; }

        /// <summary>
        /// Get or set PrimaryKey
        /// </summary>
        public object PrimaryKey { get; set; }
        
        /// <summary>
        /// Get or set TableName
        /// </summary>
        public string TableName { get; set; }
        
        /// <summary>
        /// Get or set ActiveUserId
        /// </summary>
        public object ActiveUserId { get; set; }
        
        /// <summary>
        /// Get or set Cancel
        /// </summary>
        public bool Cancel { get; set; }

        /// <summary>
        /// Get or set CancelMessage
        /// </summary>
        public string CancelMessage { get; set; }

        /// <summary>
        /// Only TableName is set; Action and Stage keep their enum defaults and ActiveUserId stays
        /// null.
        /// </summary>
        public FrActionEventArgs(string _TableName) {
            this.TableName = _TableName;
        }

        /// <summary>
        /// The Guid user id is stored boxed in an object property, so readers must cast back to
        /// Guid.
        /// </summary>
        public FrActionEventArgs(string _TableName, FrAction _Action, FrActionStage _Stage, Guid _ActiveUserId) {
            this.TableName = _TableName;
            this.Action = _Action;
            this.Stage = _Stage;
            this.ActiveUserId = _ActiveUserId;
        }
    }
}
