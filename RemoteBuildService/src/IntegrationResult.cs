/*
 * Carries the outcome of an integration request as a serializable data contract: whether one was
 * already running, an error message and a change list number.
 */
using System.Runtime.Serialization;
using System.ServiceModel;

namespace RemoteBuildService
{
    [DataContract]
    public class IntegrationResult
    {
        bool _alreadyRunning;
        string _errorMessage;
        string _changeListNumber;

        /// <summary>
        /// DataContractSerializer skips constructors when deserializing, so these empty-string
        /// defaults apply only to instances created in code.
        /// </summary>
        public IntegrationResult()
        {
            AlreadyRunning = false;
            ErrorMessage = "";
            ChangeListNumber = "";
        }

        [DataMember]
        public bool AlreadyRunning { get { return _alreadyRunning; } set { _alreadyRunning = value; } }

        [DataMember]
        public string ErrorMessage { get { return _errorMessage; } set { _errorMessage = value; } }

        [DataMember]
        public string ChangeListNumber { get { return _changeListNumber; } set { _changeListNumber = value; } }

    }
}
