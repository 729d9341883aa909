/*
 * Gathers keep-or-drop choices for incoming feature columns, then commits them through Apply.
 */
namespace Jaltavan.Data {
    public interface FeatureManager {
        FilterInfo IncommingFeatures {
            get;
        }
     
        void Keep(ColumnInfo info,bool keep);
        

        void Apply();
      

   
    }
}
