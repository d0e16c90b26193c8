/*
 * Holds plain data classes whose string-typed or object-typed properties store values in private
 * fields, with no checks or conversion. Envelope, Body and BrowseReponse model the layers of a
 * browse response. The nested GroupCoordinatorChangeMessageRootObject groups the fields of a group
 * coordinator change message: status, name, websocket address and player id.
 */
using Crestron.SimplSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Crestron.SimplSharp.Net.Http;

namespace CallaTo
{
    public class XMLStructures
    {
        public XMLStructures()
        {

        }
    }

    //Welratra Response Messages:
    public class Envelope
    {
        private string _Text;

        public string Body
        {
            get { return _Text; }
            set { _Text = value; }
        }
    }
    public class Body
    {
        /// <summary>
        /// The backing field is named _Text even though it holds a BrowseReponse object, not text.
        /// </summary>
        private BrowseReponse _Text;

        public BrowseReponse browseResponse
        {
            get { return _Text; }
            set { _Text = value; }
        }
    }

    /// <summary>
    /// Every value, including the counts NumberReturned and TotalMatches, is kept as a string, so
    /// callers must parse it before doing arithmetic, for example turning "25" into 25.
    /// </summary>
    public class BrowseReponse
    {
        private string _Result;
        private string _NumberReturned;
        private string _TotalMatches;
        private string _UpdateID;

        public string Result
        {
            get { return _Result; }
            set { _Result = value; }
        }

        public string NumberReturned
        {
            get { return _NumberReturned; }
            set { _NumberReturned = value; }
        }

        public string TotalMatches
        {
            get { return _TotalMatches; }
            set { _TotalMatches = value; }
        }

        public string UpdateID
        {
            get { return _UpdateID; }
            set { _UpdateID = value; }
        }
    }
	
	public class GroupCoordinatorChangeMessageStructure
	{
	    public GroupCoordinatorChangeMessageStructure()
		{

        }

		/// <summary>
		/// Because this type is nested, code names it through its outer class as
		/// GroupCoordinatorChangeMessageStructure.GroupCoordinatorChangeMessageRootObject. The
		/// outer class adds only an empty constructor.
		/// </summary>
		public class GroupCoordinatorChangeMessageRootObject
        {
		    private string _groupStatus;
			private string _groupName;
			private string _websocketUrl;
			private string _playerId;
		
			public string groupStatus
			{
				get{return _groupStatus;}
				set{_groupStatus = value;}
			}
			public string groupName
			{
				get{return _groupName;}
				set{_groupName = value;}
			}
			public string websocketUrl
			{
				get{return _websocketUrl;}
				set{_websocketUrl = value;}
			}
			public string playerId
			{
				get{return _playerId;}
				set{_playerId = value;}
			}

		}
	}
	

}
