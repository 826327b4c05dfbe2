/*
 * Fills the collaborator list of a sharing dialog. The constructor registers seven role keys with
 * display texts from CheckSetter before handing the item to ListMock. FillBatchDescriptor then
 * adds one owner row built from the first collaborator's creator fields, followed by one row per
 * collaborator whose role and status FillConfiguration and TestConfiguration convert to display
 * text.
 */
using AirExplorer.Annotations;
using AirExplorer.Composer;
using AirExplorer.Containers;
using AirExplorer.Expressions;
using AirExplorer.Listeners;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Renci.Schemes
{
    class ServiceRegistry : MockBaseExpression
    {
        /// <summary>
        /// The owner role is not among these pairs; it appears only in the generated owner row.
        /// </summary>
        public ServiceRegistry(PrototypeCode item) {
            _RegPredicate.Add(new KeyValuePair<String, String>("editor", AuthenticationInterpreterListener.CheckSetter("EDITOR")));
            _RegPredicate.Add(new KeyValuePair<String, String>("co-owner", AuthenticationInterpreterListener.CheckSetter("COOWNER")));
            _RegPredicate.Add(new KeyValuePair<String, String>("viewer uploader", AuthenticationInterpreterListener.CheckSetter("VIEWERUPLOADER")));
            _RegPredicate.Add(new KeyValuePair<String, String>("previewer uploader", AuthenticationInterpreterListener.CheckSetter("PREVIEWERUPLOADER")));
            _RegPredicate.Add(new KeyValuePair<String, String>("viewer", AuthenticationInterpreterListener.CheckSetter("VIEWER")));
            _RegPredicate.Add(new KeyValuePair<String, String>("previewer", AuthenticationInterpreterListener.CheckSetter("PREVIEWER")));
            _RegPredicate.Add(new KeyValuePair<String, String>("uploader", AuthenticationInterpreterListener.CheckSetter("UPLOADER")));
            ListMock(item);
        }

        /// <summary>
        /// Only pending and accepted are translated; any other status, including null, is shown as
        /// received.
        /// </summary>
        String TestConfiguration(String ident) {
            if(ident == "pending") return AuthenticationInterpreterListener.CheckSetter("PENDING");
            if(ident == "accepted") return AuthenticationInterpreterListener.CheckSetter("ACCEPTED");
            return ident;
        }

        /// <summary>
        /// Maps a role key to its display text by switching on length, then on the first character,
        /// before the exact comparison; null, unknown keys and every 7-character string come back
        /// unchanged. For example, co-owner has length 8 and starts with c, so it yields the
        /// COOWNER text, while the 7-character coowner is returned as is.
        /// </summary>
        String FillConfiguration(String config) {
            if(config != null) {
                if(config.Length == 7) return config;
                switch(config.Length) {
                    case 18:
                        if(config == "previewer uploader") return AuthenticationInterpreterListener.CheckSetter("PREVIEWERUPLOADER");
                        break;
                    case 15:
                        if(config == "viewer uploader") return AuthenticationInterpreterListener.CheckSetter("VIEWERUPLOADER");
                        break;
                    case 5:
                        if(config == "owner") return AuthenticationInterpreterListener.CheckSetter("OWNER");
                        break;
                    case 6:
                        if(config[0] != 'e') {
                            if(config[0] == 'v') {
                                if(config == "viewer") return AuthenticationInterpreterListener.CheckSetter("VIEWER");
                            }
                            
                        } else {
                            if(config == "editor") return AuthenticationInterpreterListener.CheckSetter("EDITOR");
                        }
                        
                        break;
                    case 8:
                        if(config[0] != 'c') {
                            if(config[0] == 'u') {
                                if(config == "uploader") return AuthenticationInterpreterListener.CheckSetter("UPLOADER");
                            }
                        
                        } else {
                            if(config == "co-owner") return AuthenticationInterpreterListener.CheckSetter("COOWNER");
                        }
                        break;
                    case 9:
                        if(config == "previewer") return AuthenticationInterpreterListener.CheckSetter("PREVIEWER");
                        break;
                }
            }
            return  config;
		}

        /// <summary>
        /// The owner row is added once, before the first collaborator's row, from that
        /// collaborator's creator name and login, with an empty status; an empty list adds no rows.
        /// Each item is cast with as, so one that is not an IteratorExpressionContainer becomes
        /// null and the property access throws.
        /// </summary>
        protected override void FillBatchDescriptor(List<GetterPredicate> last) {
            Boolean ownerAdded = false;
            foreach (GetterPredicate getterPredicate in last) {
				if ( ownerAdded == false ) {
					ownerAdded = true;
					ListViewItem listViewItem = new ListViewItem(new string[] { ( getterPredicate as IteratorExpressionContainer ).ChangeConfiguration() , ( getterPredicate as IteratorExpressionContainer ).AddConfiguration() , FillConfiguration("owner") , "" } );
					indexerPredicate.Items.Add ( listViewItem );
				}
				ListViewItem listViewItem2 = new ListViewItem ( new string [] { getterPredicate.Name , getterPredicate.Email , FillConfiguration(getterPredicate.Role) , TestConfiguration ( ( getterPredicate as IteratorExpressionContainer ).Status ) } );
				// Only collaborator rows carry their object in Tag; the owner row has none.
				listViewItem2.Tag = getterPredicate ;
				indexerPredicate.Items.Add ( listViewItem2 );
            }
        }
	}
}
