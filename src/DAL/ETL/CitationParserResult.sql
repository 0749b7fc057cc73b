create table CitationParserResult (
    SrcID int not null,
    PubTime nvarchar(100) null,
    JournalName nvarchar(1000) null,
    BookTitleMeeting nvarchar(2000) null,
    Title nvarchar(4000) null,
    Authors nvarchar(4000) null,
    Volume nvarchar(100) null,
    Issue nvarchar(100) null,
    Pages nvarchar(100) null
);
