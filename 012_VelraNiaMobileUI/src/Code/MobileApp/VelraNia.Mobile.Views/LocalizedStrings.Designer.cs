namespace VelraNia.Mobile.UI {
    public partial class LocalizedStrings {

        public static string YourCompanyHasQuestionsForYouBasedOnYourDepartmentLocationOrJobSelection {
            get {
                return ResourceManager.GetString("YourCompanyHasQuestionsForYouBasedOnYourDepartmentLocationOrJobSelection", resourceCulture);
            }
        }

        public static string YourCompanyMakesUseOfTheTimeOffFeatureHoweverYouHaventBeenAssignedToAnyPoliciesIfYouFeelThisIsInErrorPleaseContactYouManagerOrEmployer {
            get {
                return ResourceManager.GetString("YourCompanyMakesUseOfTheTimeOffFeatureHoweverYouHaventBeenAssignedToAnyPoliciesIfYouFeelThisIsInErrorPleaseContactYouManagerOrEmployer", resourceCulture);
            }
        }

        public static string YourCurrentBalance {
            get {
                return ResourceManager.GetString("YourCurrentBalance", resourceCulture);
            }
        }

        public static string YourEmployerHasRequiredLocationServicesAndOrPreciseLocationBePermittedWhileClockedIn {
            get {
                return ResourceManager.GetString("YourEmployerHasRequiredLocationServicesAndOrPreciseLocationBePermittedWhileClockedIn", resourceCulture);
            }
        }

        public static string YourEmployerHasSetRequirementsForKeepingLocationPermissions {
            get {
                return ResourceManager.GetString("YourEmployerHasSetRequirementsForKeepingLocationPermissions", resourceCulture);
            }
        }

        public static string YourEmployerHasSetRequirementsForKeepingYourLocationServicesEnabledButTheyHaveBeenDisabled {
            get {
                return ResourceManager.GetString("YourEmployerHasSetRequirementsForKeepingYourLocationServicesEnabledButTheyHaveBeenDisabled", resourceCulture);
            }
        }

        public static string YoureNotPermittedToPerformThisAction {
            get {
                return ResourceManager.GetString("YoureNotPermittedToPerformThisAction", resourceCulture);
            }
        }

        public static string YourLocationIsSavedEveryTimeYouClockIn {
            get {
                return ResourceManager.GetString("YourLocationIsSavedEveryTimeYouClockIn", resourceCulture);
            }
        }

        public static string YourLoginHasExpiredOrChanged {
            get {
                return ResourceManager.GetString("YourLoginHasExpiredOrChanged", resourceCulture);
            }
        }

        public static string YourRemainingHoursMinusAnyPendingRequests {
            get {
                return ResourceManager.GetString("YourRemainingHoursMinusAnyPendingRequests", resourceCulture);
            }
        }

        public static string YourResponse {
            get {
                return ResourceManager.GetString("YourResponse", resourceCulture);
            }
        }

        public static string YourSingInLinkHasBeenSentToEmail {
            get {
                return ResourceManager.GetString("YourSingInLinkHasBeenSentToEmail", resourceCulture);
            }
        }

        public static string YourTimeOffIsNotLimited {
            get {
                return ResourceManager.GetString("YourTimeOffIsNotLimited", resourceCulture);
            }
        }

        public static string YouveBeenOnBreakForAHalfAnHour {
            get {
                return ResourceManager.GetString("YouveBeenOnBreakForAHalfAnHour", resourceCulture);
            }
        }

        public static string YouveBeenWorkingForAbout4HoursTimeForABreak {
            get {
                return ResourceManager.GetString("YouveBeenWorkingForAbout4HoursTimeForABreak", resourceCulture);
            }
        }

        public static string YouveMadeChangesToTheseNotesButHaventSave {
            get {
                return ResourceManager.GetString("YouveMadeChangesToTheseNotesButHaventSave", resourceCulture);
            }
        }

        public static string YouveMadeChangesToThisTimeSegmentWouldYouLikeToDiscardTheChangesAndLeaveOrStayAndSaveTheChanges {
            get {
                return ResourceManager.GetString("YouveMadeChangesToThisTimeSegmentWouldYouLikeToDiscardTheChangesAndLeaveOrStayAndSaveTheChanges", resourceCulture);
            }
        }

        public static string YouveWorkedAbout8HoursSoFarDontForgetToClockOutWhenYoureFinished {
            get {
                return ResourceManager.GetString("YouveWorkedAbout8HoursSoFarDontForgetToClockOutWhenYoureFinished", resourceCulture);
            }
        }

        public static string YouWillStayClockedInAndYourResponsesWillNotBeSaved {
            get {
                return ResourceManager.GetString("YouWillStayClockedInAndYourResponsesWillNotBeSaved", resourceCulture);
            }
        }
    }
}
